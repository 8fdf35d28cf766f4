namespace Welrazo.Models
{
    /// <summary>
    /// The settings categories, used as SettingListModel.Id. Values start at 1, because a missing
    /// Id reads as 0.
    /// </summary>
    public enum HamburgerMenuOptions
    {
        QuickSettings = 1,
        RecordingSettings,
        OfflineModeSettings,
        SoundsSettings,
        SoundsVolumeBalance,
        HardwareKeyboard,
        SpeechSettings,
        MiscSettings
    }
}
