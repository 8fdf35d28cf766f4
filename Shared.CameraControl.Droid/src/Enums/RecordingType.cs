/*
 * Names the two kinds of recording: sound alone, or sound with picture.
 */
namespace Shared.CameraControl.Droid.Enums
{
    public enum RecordingType
    {
        AudioOnly,
        AudioVideo
    }
}
