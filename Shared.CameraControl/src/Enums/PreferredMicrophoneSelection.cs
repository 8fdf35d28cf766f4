namespace Shared.CameraControl.Enums
{
    /// <summary>
    /// None leaves the choice of input to the system.
    /// </summary>
    public enum PreferredMicrophoneSelection
    {
        None,
        SPEAKER,
        HEADPHONES_AND_BLUETOOTH,
        BUSBUILTIN,
        BLUETOOTH
    }
}
