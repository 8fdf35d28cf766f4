/*
 * String keys for recording-button and page or app lifecycle messages; each constant's value
 * equals its own field name.
 */
namespace Shared.CameraControl.Constants
{
    public static class MessageNames
    {
        public const string OnStartStopRecordingClicked = "OnStartStopRecordingClicked";
        public const string OnHostPageAppearing = "OnHostPageAppearing";
        public const string OnHostPageDisappearing = "OnHostPageDisappearing";
        public const string OnAppSleep = "OnAppSleep";
        public const string OnAppResume = "OnAppResume";
    }
}
