namespace Shared.CameraControl.Enums
{
    /// <summary>
    /// The medium steps are half the camera's limit. The settings' names (darkness, brightness,
    /// no change, default) share the values of the camera's names.
    /// </summary>
    public enum RecordingExposureCompensation
    {
        Normal,
        NegativeMax,
        NegativeMedium,
        PositiveMedium,
        PositiveMax,

        Default = Normal,
        NoChange = Normal,
        MorePhotoDarkness = NegativeMax,
        LessPhotoDarkness = NegativeMedium,
        LessPhotoBrightness = PositiveMedium,
        MorePhotoBrightness = PositiveMax
    }
}
