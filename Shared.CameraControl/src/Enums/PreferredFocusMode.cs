namespace Shared.CameraControl.Enums
{
    public enum PreferredFocusMode
    {
        Continuous,
        FocusInfinity,
        Fixed,
        Auto,

        /// <summary>
        /// The settings' spelling of Continuous, with the same value.
        /// </summary>
        Continous = Continuous
    }
}
