namespace Welrazo.Analytics
{
    /// <summary>
    /// The member names are sent to analytics through LogGetWelrazoPremiumDialogActionTapped, so
    /// renaming one changes the value that is reported.
    /// </summary>
    public enum GetWelrazoPremiumPromptReason
    {
        InternetConnectionGuardConnectionLost, 
        PlaylistMissingAllLoopsAvailable, 
        PlaylistExceededMaxMetronomesCount, 
        PlaylistExceededMaxMetronomeSequencesCount, 
        PlaylistMissingAudioTrackSupport, 
        PlaylistMissingAudioTrackMetronomeSupport, 
        MissingFullPracticeMode, 
        MissingCloudBackupSupport, 
        MissingStudioExport, 
        MissingRemoteController, 
        MissingAudioPrompter,
		/// <summary>
		/// The playlist editor reasons come in pairs, a plain value and a matching Warning value.
		/// </summary>
		PlaylistEditorMetronomeSequencesFull,
		PlaylistEditorMetronomeSequencesFullWarning,
		PlaylistEditorMissingAudioTrackSupport,
		PlaylistEditorMissingAudioTrackSupportWarning,
		PlaylistEditorExceededMaxMetronomesCount,
		PlaylistEditorExceededMaxMetronomesCountWarning
    }
}
