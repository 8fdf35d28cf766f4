/*
 * Application-wide settings live in a platform key-value store and are exposed as typed
 * properties. Each getter reads from the store and each setter writes straight back to it, and the
 * object keeps no copy of any value. The constructor resolves the store and then seeds a default
 * for every stored key that is absent, so a getter on a fresh install finds a value of the type it
 * reads. Plain values are stored as bool, int, string or DateTime, enums are read back through an
 * int cast, model objects and the key-binding list are serialized to strings through
 * StaticHelpers, and a Guid is kept in its string form. A few int setters clamp to a fixed range
 * before writing, while their getters return whatever is stored.
 */
using System;
using System.Collections.Generic;
using Welrazo.Enums;
using Welrazo.Models;
using FormsHelper;
using FormsHelper.Mvvm;
using Shared.CameraControl.Enums;
using Shared.CameraControl.Models;
using Shared.PlatformComponents.ApplicationSettings.Interfaces;

namespace Welrazo.Helpers
{
    /// <summary>
    /// Each property reads and writes the platform settings store under a key taken from nameof.
    /// Renaming a property therefore changes its storage key, and values saved under the old name
    /// are no longer found.
    /// </summary>
    public class GlobalSettings : ViewModelBase
    {
        /// <summary>
        /// Assigned once in the constructor. Every property accessor depends on it.
        /// </summary>
        IApplicationSettings settings;


        /// <summary>
        /// The defaults step seeds this flag as false. Each read goes back to the store, so a value
        /// written here is what every later read returns.
        /// </summary>
        public bool IsSamplePlaylistCreated
        {
            get => settings.GetValue<bool>(nameof(IsSamplePlaylistCreated));
            set => settings.AddOrUpdateValue(nameof(IsSamplePlaylistCreated), value);
        }

        /// <summary>
        /// Seeded as false. This flag and IsDeviceCameraSetupScanned are separate keys, and nothing
        /// in this class sets one when the other changes.
        /// </summary>
        public bool IsDeviceCameraSetupDefaulted
        {
            get => settings.GetValue<bool>(nameof(IsDeviceCameraSetupDefaulted));
            set => settings.AddOrUpdateValue(nameof(IsDeviceCameraSetupDefaulted), value);
        }

        /// <summary>
        /// Seeded as false. It is an independent bool with no link to the defaulted flag above.
        /// </summary>
        public bool IsDeviceCameraSetupScanned
        {
            get => settings.GetValue<bool>(nameof(IsDeviceCameraSetupScanned));
            set => settings.AddOrUpdateValue(nameof(IsDeviceCameraSetupScanned), value);
        }

        /// <summary>
        /// Seeded as false. This flag, IsRecordingUnprocessedAudioEnabled and IsRecordingAudioOnly
        /// are stored independently, so this class allows any combination of the three.
        /// </summary>
        public bool IsRecordingEnabled
        {
            get => settings.GetValue<bool>(nameof(IsRecordingEnabled));
            set => settings.AddOrUpdateValue(nameof(IsRecordingEnabled), value);
        }

        /// <summary>
        /// Seeded as false. Setting it does not change IsRecordingEnabled or IsRecordingAudioOnly.
        /// </summary>
        public bool IsRecordingUnprocessedAudioEnabled
        {
            get => settings.GetValue<bool>(nameof(IsRecordingUnprocessedAudioEnabled));
            set => settings.AddOrUpdateValue(nameof(IsRecordingUnprocessedAudioEnabled), value);
        }

        /// <summary>
        /// Seeded as false. It is a plain bool, and no other key is touched when it is written.
        /// </summary>
        public bool IsRecordingAudioOnly
        {
            get => settings.GetValue<bool>(nameof(IsRecordingAudioOnly));
            set => settings.AddOrUpdateValue(nameof(IsRecordingAudioOnly), value);
        }

        /// <summary>
        /// Seeded as true, one of the few bool settings whose default is on.
        /// </summary>
        public bool IsScreenSleepBlocked
        {
            get => settings.GetValue<bool>(nameof(IsScreenSleepBlocked));
            set => settings.AddOrUpdateValue(nameof(IsScreenSleepBlocked), value);
        }

        /// <summary>
        /// Seeded as true, while the two speech sub-flags below are seeded as false. The store
        /// keeps all three as separate keys with no dependency enforced here.
        /// </summary>
        public bool IsSpeechSynthesisEnabled
        {
            get => settings.GetValue<bool>(nameof(IsSpeechSynthesisEnabled));
            set => settings.AddOrUpdateValue(nameof(IsSpeechSynthesisEnabled), value);
        }

        /// <summary>
        /// Seeded as false and stored independently of IsSpeechSynthesisEnabled.
        /// </summary>
        public bool IsSpeechForTitlesEnabled
        {
            get => settings.GetValue<bool>(nameof(IsSpeechForTitlesEnabled));
            set => settings.AddOrUpdateValue(nameof(IsSpeechForTitlesEnabled), value);
        }

        /// <summary>
        /// Seeded as false and stored independently of IsSpeechSynthesisEnabled.
        /// </summary>
        public bool IsSpeechForRecordingConfirmationEnabled
        {
            get => settings.GetValue<bool>(nameof(IsSpeechForRecordingConfirmationEnabled));
            set => settings.AddOrUpdateValue(nameof(IsSpeechForRecordingConfirmationEnabled), value);
        }

        /// <summary>
        /// Among the quick-change flags, the defaults step seeds recording, camera and speech as
        /// true, and exposure compensation, metronome volume and sounds balance as false.
        /// </summary>
        public bool IsQuickRecordingEnablingAllowed
        {
            get => settings.GetValue<bool>(nameof(IsQuickRecordingEnablingAllowed));
            set => settings.AddOrUpdateValue(nameof(IsQuickRecordingEnablingAllowed), value);
        }

        /// <summary>
        /// Seeded as true. It is a plain bool with no link to the other quick-change flags.
        /// </summary>
        public bool IsQuickCameraChangingAllowed
        {
            get => settings.GetValue<bool>(nameof(IsQuickCameraChangingAllowed));
            set => settings.AddOrUpdateValue(nameof(IsQuickCameraChangingAllowed), value);
        }

        /// <summary>
        /// Seeded as false, unlike the quick recording and camera flags.
        /// </summary>
        public bool IsQuickRecordingExposureCompensationAllowed
        {
            get => settings.GetValue<bool>(nameof(IsQuickRecordingExposureCompensationAllowed));
            set => settings.AddOrUpdateValue(nameof(IsQuickRecordingExposureCompensationAllowed), value);
        }

        /// <summary>
        /// Seeded as true.
        /// </summary>
        public bool IsQuickSpeechSynthesisEnablingAllowed
        {
            get => settings.GetValue<bool>(nameof(IsQuickSpeechSynthesisEnablingAllowed));
            set => settings.AddOrUpdateValue(nameof(IsQuickSpeechSynthesisEnablingAllowed), value);
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsQuickMetronomeSoundsVolumeChangingAllowed
        {
            get => settings.GetValue<bool>(nameof(IsQuickMetronomeSoundsVolumeChangingAllowed));
            set => settings.AddOrUpdateValue(nameof(IsQuickMetronomeSoundsVolumeChangingAllowed), value);
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsQuickSoundsBalanceChangingAllowed
        {
            get => settings.GetValue<bool>(nameof(IsQuickSoundsBalanceChangingAllowed));
            set => settings.AddOrUpdateValue(nameof(IsQuickSoundsBalanceChangingAllowed), value);
        }

        /// <summary>
        /// Seeded as true.
        /// </summary>
        public bool IsPracticeReminderEnabled
        {
            get => settings.GetValue<bool>(nameof(IsPracticeReminderEnabled));
            set => settings.AddOrUpdateValue(nameof(IsPracticeReminderEnabled), value);
        }

        /// <summary>
        /// Seeded as 0. The setter does no clamping, so a negative value, or a value wrapped by
        /// arithmetic in a caller, is stored as given.
        /// </summary>
        public int PendingSynchronizationWelrazoPoints
        {
            get => settings.GetValue<int>(nameof(PendingSynchronizationWelrazoPoints));
            set => settings.AddOrUpdateValue(nameof(PendingSynchronizationWelrazoPoints), value);
        }

        /// <summary>
        /// Seeded as 0 and kept under its own key. Nothing here adds the pending count to it or
        /// keeps the two counts in step.
        /// </summary>
        public int WelrazoCloudSynchronizedWelrazoPoints
        {
            get => settings.GetValue<int>(nameof(WelrazoCloudSynchronizedWelrazoPoints));
            set => settings.AddOrUpdateValue(nameof(WelrazoCloudSynchronizedWelrazoPoints), value);
        }

        /// <summary>
        /// Seeded as false. It is a plain bool with no link to the point counters.
        /// </summary>
        public bool HasPendingClaimAchievements
        {
            get => settings.GetValue<bool>(nameof(HasPendingClaimAchievements));
            set => settings.AddOrUpdateValue(nameof(HasPendingClaimAchievements), value);
        }

        /// <summary>
        /// The value is a count of whole seconds in an int, not a TimeSpan, so callers convert it
        /// themselves. The setter does not clamp, and a negative count is stored unchanged.
        /// </summary>
        public int RemainingOfflineTimeSeconds
        {
            get => settings.GetValue<int>(nameof(RemainingOfflineTimeSeconds));
            set => settings.AddOrUpdateValue(nameof(RemainingOfflineTimeSeconds), value);
        }

        /// <summary>
        /// Not stored: offline (ad-free) mode is on with Welrazo premium.
        /// </summary>
        public bool IsOfflineModeEnabled => StaticHelpers.HasWelrazoPremium();

        /// <summary>
        /// Each read calls the deserializer again on the stored string, and the setter is the only
        /// path that writes. Changes made to the members of a returned object reach the store only
        /// when that object is assigned back through this property.
        /// </summary>
        public RecordingStoreUri RecordingPathUri
        {
            // The stored value is a serialized string. The setter serializes through the same
            // helper, so both sides must stay in step.
            get => StaticHelpers.DeserializeObject<RecordingStoreUri>(settings.GetValue<string>(nameof(RecordingPathUri)));
            // The whole object is serialized on every assignment, replacing the previous string
            // under this key.
            set => settings.AddOrUpdateValue(nameof(RecordingPathUri), StaticHelpers.SerializeObject(value));
        }

        /// <summary>
        /// Like RecordingPathUri, the store holds only a string. A returned object is detached from
        /// it, so edits to its members must be assigned back here to be stored.
        /// </summary>
        public RecordingSettingsModel RecordingSettings
        {
            // The stored value is a serialized string produced by StaticHelpers.SerializeObject in
            // the setter.
            get => StaticHelpers.DeserializeObject<RecordingSettingsModel>(settings.GetValue<string>(nameof(RecordingSettings)));
            // Assigning replaces the entire stored string, so every member of the model is written
            // at once.
            set => settings.AddOrUpdateValue(nameof(RecordingSettings), StaticHelpers.SerializeObject(value));
        }

        /// <summary>
        /// The defaults step seeds PreferredMicrophoneSelection.None, written as the enum and not
        /// as an int.
        /// </summary>
        public PreferredMicrophoneSelection PreferredMicrophoneSelection
        {
            // The stored value is read as int and cast. Any int is accepted, including values
            // outside the enum's named members.
            get => (PreferredMicrophoneSelection)settings.GetValue<int>(nameof(PreferredMicrophoneSelection));
            // The enum is passed as is. The getter relies on the store returning it as an int.
            set => settings.AddOrUpdateValue(nameof(PreferredMicrophoneSelection), value);
        }

        /// <summary>
        /// The seeded default is passed as the enum value itself, as with the microphone setting.
        /// The getter still reads an int and casts it.
        /// </summary>
        public PreferredFocusMode PreferredFocusMode
        {
            get => (PreferredFocusMode)settings.GetValue<int>(nameof(PreferredFocusMode));
            // The setter passes the enum uncast, in the same way the defaults step writes it.
            set => settings.AddOrUpdateValue(nameof(PreferredFocusMode), value);
        }

        /// <summary>
        /// The defaults step seeds RecordingExposureCompensation.Default, passed as the enum and
        /// read back through an int cast.
        /// </summary>
        public RecordingExposureCompensation RecordingExposureCompensation
        {
            get => (RecordingExposureCompensation)settings.GetValue<int>(nameof(RecordingExposureCompensation));
            set => settings.AddOrUpdateValue(nameof(RecordingExposureCompensation), value);
        }

        /// <summary>
        /// The five dialog flags starting here are each seeded as false and stored as separate bool
        /// keys.
        /// </summary>
        public bool IsOnboardingTutorialDialogDisabled
        {
            get => settings.GetValue<bool>(nameof(IsOnboardingTutorialDialogDisabled));
            set => settings.AddOrUpdateValue(nameof(IsOnboardingTutorialDialogDisabled), value);
        }

        public bool IsEditPlaylistlDialogDisabled
        {
            get => settings.GetValue<bool>(nameof(IsEditPlaylistlDialogDisabled));
            set => settings.AddOrUpdateValue(nameof(IsEditPlaylistlDialogDisabled), value);
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsPracticeChartsDialogDisabled
        {
            get => settings.GetValue<bool>(nameof(IsPracticeChartsDialogDisabled));
            set => settings.AddOrUpdateValue(nameof(IsPracticeChartsDialogDisabled), value);
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsPracticeLoopsDialogDisabled
        {
            get => settings.GetValue<bool>(nameof(IsPracticeLoopsDialogDisabled));
            set => settings.AddOrUpdateValue(nameof(IsPracticeLoopsDialogDisabled), value);
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsAchievementsDialogDisabled
        {
            get => settings.GetValue<bool>(nameof(IsAchievementsDialogDisabled));
            set => settings.AddOrUpdateValue(nameof(IsAchievementsDialogDisabled), value);
        }

        /// <summary>
        /// Seeded as 120. This class enforces no tempo range, so 0 or a negative tempo is stored as
        /// given.
        /// </summary>
        public int SimpleMetronomeStoredTempo
        {
            get => settings.GetValue<int>(nameof(SimpleMetronomeStoredTempo));
            set => settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredTempo), value);
        }

        /// <summary>
        /// The numerator and the beat pattern are separate keys. Writing one does not update the
        /// other, and nothing in this class keeps their lengths consistent at runtime.
        /// </summary>
        public int SimpleMetronomeStoredMeterNumerator
        {
            get => settings.GetValue<int>(nameof(SimpleMetronomeStoredMeterNumerator));
            set => settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredMeterNumerator), value);
        }

        /// <summary>
        /// Seeded as 8 and stored without validation. Any int, including 0, is accepted.
        /// </summary>
        public int SimpleMetronomeStoredMeterDenominator
        {
            get => settings.GetValue<int>(nameof(SimpleMetronomeStoredMeterDenominator));
            set => settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredMeterDenominator), value);
        }

        /// <summary>
        /// The getter returns the stored string unchanged. It does not check the string's length
        /// against the numerator.
        /// </summary>
        public string SimpleMetronomeStoredBeatPattern
        {
            get => settings.GetValue<string>(nameof(SimpleMetronomeStoredBeatPattern));
            set => settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredBeatPattern), value);
        }

        /// <summary>
        /// This key is separate from SimpleMetronomeStoredTempo, so changing the tempo in one mode
        /// leaves the other mode's stored tempo as it was. Both are seeded as 120.
        /// </summary>
        public int PracticeModeStoredTempo
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredTempo));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredTempo), value);
        }

        /// <summary>
        /// Seeded as 8 and stored independently of the practice-mode beat pattern.
        /// </summary>
        public int PracticeModeStoredMeterNumerator
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredMeterNumerator));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredMeterNumerator), value);
        }

        /// <summary>
        /// Seeded as 8 with no validation on write.
        /// </summary>
        public int PracticeModeStoredMeterDenominator
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredMeterDenominator));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredMeterDenominator), value);
        }

        /// <summary>
        /// The defaults step seeds the same eight-character pattern used by the simple metronome.
        /// The two are still stored under separate keys.
        /// </summary>
        public string PracticeModeStoredBeatPattern
        {
            get => settings.GetValue<string>(nameof(PracticeModeStoredBeatPattern));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredBeatPattern), value);
        }

        /// <summary>
        /// The value passes only through the setter below within this class, and the seeded 0 is in
        /// range. A stored value outside 0..4 can therefore come only from a write that does not
        /// use this setter.
        /// </summary>
        public int MetronomeMarkerReadingOffset
        {
            get
            {
                // The getter does not clamp. Only the setter keeps the value in 0..4.
                var result = settings.GetValue<int>(nameof(MetronomeMarkerReadingOffset));
                return result;
            }
            set
            {
                // The value is clamped to 0..4 before storing. For example, 7 is stored as 4 and
                // -2 as 0.
                if (value > 4)
                {
                    // Both checks are independent, and their order cannot matter, because no value
                    // is both above 4 and below 0.
                    value = 4;
                }
                if (value < 0)
                {
                    value = 0;
                }

                // The write happens after both checks, so the value stored through this path is
                // always within 0..4.
                settings.AddOrUpdateValue(nameof(MetronomeMarkerReadingOffset), value);
            }
        }

        /// <summary>
        /// The getter returns the stored value as is. The 0..4 range holds only for values written
        /// through the setter or by the defaults step.
        /// </summary>
        public int ComplexMetronomeCountInLoops
        {
            get
            {
                var result = settings.GetValue<int>(nameof(ComplexMetronomeCountInLoops));
                return result;
            }
            set
            {
                // The value is clamped to 0..4 before storing. For example, 9 is stored as 4 and
                // -1 as 0.
                if (value > 4)
                {
                    value = 4;
                }
                if (value < 0)
                {
                    value = 0;
                }

                // The clamped value replaces any earlier count under this key.
                settings.AddOrUpdateValue(nameof(ComplexMetronomeCountInLoops), value);
            }
        }

        /// <summary>
        /// The floor here is 1 rather than the 0 used by the two clamped settings above, so a
        /// stored amount written through this setter is never zero.
        /// </summary>
        public int FastForwardRewindAmount
        {
            get
            {
                // The value is read without clamping. The seeded default of 3 and the setter keep
                // it within 1..10.
                var result = settings.GetValue<int>(nameof(FastForwardRewindAmount));
                return result;
            }
            set
            {
                // The value is clamped to 1..10, so it is never zero. For example, 0 is stored as
                // 1 and 15 as 10.
                if (value > 10)
                {
                    value = 10;
                }
                if (value < 1)
                {
                    value = 1;
                }

                // Only the clamped value reaches the store. For example, a request of 12 is
                // written as 10.
                settings.AddOrUpdateValue(nameof(FastForwardRewindAmount), value);
            }
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsPlaylistMetronomeAutostartEnabled
        {
            get => settings.GetValue<bool>(nameof(IsPlaylistMetronomeAutostartEnabled));
            set => settings.AddOrUpdateValue(nameof(IsPlaylistMetronomeAutostartEnabled), value);
        }

        /// <summary>
        /// The bounds are the same 1..10 as FastForwardRewindAmount but are coded separately, so
        /// changing one range leaves the other as it is.
        /// </summary>
        public int MetronomeBpmChangeStep
        {
            get
            {
                var result = settings.GetValue<int>(nameof(MetronomeBpmChangeStep));
                return result;
            }
            set
            {
                // The value is clamped to 1..10, so a tempo step is always at least 1. For
                // example, 0 is stored as 1 and 25 as 10.
                if (value > 10)
                {
                    value = 10;
                }
                if (value < 1)
                {
                    value = 1;
                }

                // After clamping, a request of -5 is written as 1 and a request of 4 is written
                // unchanged.
                settings.AddOrUpdateValue(nameof(MetronomeBpmChangeStep), value);
            }
        }

        /// <summary>
        /// Seeded as 10. The setter does not clamp, so any int, including 0 or a negative value, is
        /// stored.
        /// </summary>
        public int PracticeModeStoredTempoModifier
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredTempoModifier));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredTempoModifier), value);
        }

        /// <summary>
        /// Seeded as 4 and stored independently of the modifier and its unit index.
        /// </summary>
        public int PracticeModeStoredTempoModifierTriggerValue
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredTempoModifierTriggerValue));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredTempoModifierTriggerValue), value);
        }

        /// <summary>
        /// Seeded as 1. This class does not bounds-check the index, so it is stored whatever its
        /// value.
        /// </summary>
        public int PracticeModeStoredTempoModifierUnitIndex
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredTempoModifierUnitIndex));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredTempoModifierUnitIndex), value);
        }

        /// <summary>
        /// Seeded as 100. It is stored as given, with no comparison against
        /// PracticeModeStoredRandomMaximumTempo.
        /// </summary>
        public int PracticeModeStoredRandomMinimumTempo
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredRandomMinimumTempo));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredRandomMinimumTempo), value);
        }

        /// <summary>
        /// Seeded as 200. Writing it does not read or adjust the minimum.
        /// </summary>
        public int PracticeModeStoredRandomMaximumTempo
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredRandomMaximumTempo));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredRandomMaximumTempo), value);
        }

        /// <summary>
        /// Seeded as 1 and written without any range check.
        /// </summary>
        public int PracticeModeStoredMetronomeMuteTriggerValueUnitIndex
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredMetronomeMuteTriggerValueUnitIndex));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredMetronomeMuteTriggerValueUnitIndex), value);
        }

        /// <summary>
        /// Seeded as 1 and written without any range check. It is a separate key from the trigger
        /// unit index above.
        /// </summary>
        public int PracticeModeStoredMetronomeMuteDurationUnitIndex
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredMetronomeMuteDurationUnitIndex));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredMetronomeMuteDurationUnitIndex), value);
        }

        /// <summary>
        /// Seeded as 4. The value is a plain int with no bound enforced here.
        /// </summary>
        public int PracticeModeStoredBarMuteDuration
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredBarMuteDuration));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredBarMuteDuration), value);
        }

        /// <summary>
        /// Seeded as 4, the same as the mute duration, but kept under its own key.
        /// </summary>
        public int PracticeModeStoredBarMuteTrigger
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredBarMuteTrigger));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredBarMuteTrigger), value);
        }

        /// <summary>
        /// The getter returns the stored int directly. A value above 100 or below 0 written by a
        /// caller comes back unchanged.
        /// </summary>
        public int PracticeModeStoredNoteMuterProbability
        {
            get => settings.GetValue<int>(nameof(PracticeModeStoredNoteMuterProbability));
            set => settings.AddOrUpdateValue(nameof(PracticeModeStoredNoteMuterProbability), value);
        }

        /// <summary>
        /// The getter returns the stored string without checking it. An empty or unknown sound key
        /// is not replaced with a default here.
        /// </summary>
        public string MetronomeSoundKeyForCowbell
        {
            get => settings.GetValue<string>(nameof(MetronomeSoundKeyForCowbell));
            set => settings.AddOrUpdateValue(nameof(MetronomeSoundKeyForCowbell), value);
        }

        /// <summary>
        /// The defaults step seeds a different sound key for the accent than for the helper, and
        /// each is stored under its own key.
        /// </summary>
        public string MetronomeSoundKeyForAccent
        {
            get => settings.GetValue<string>(nameof(MetronomeSoundKeyForAccent));
            set => settings.AddOrUpdateValue(nameof(MetronomeSoundKeyForAccent), value);
        }

        /// <summary>
        /// It is a plain string key, independent of the accent and cowbell keys.
        /// </summary>
        public string MetronomeSoundKeyForHelper
        {
            get => settings.GetValue<string>(nameof(MetronomeSoundKeyForHelper));
            set => settings.AddOrUpdateValue(nameof(MetronomeSoundKeyForHelper), value);
        }

        /// <summary>
        /// The defaults step writes this as an int, while the setter passes the enum uncast. The
        /// getter reads both cases through GetValue&lt;int&gt; and a cast.
        /// </summary>
        public MetronomeSoundBalance MetronomeSoundBalance
        {
            get => (MetronomeSoundBalance)settings.GetValue<int>(nameof(MetronomeSoundBalance));
            set => settings.AddOrUpdateValue(nameof(MetronomeSoundBalance), value);
        }

        /// <summary>
        /// Seeded as 100. The setter does not clamp, so a percentage above 100 or below 0 is stored
        /// as given.
        /// </summary>
        public int MetronomeSoundVolumePercent
        {
            get => settings.GetValue<int>(nameof(MetronomeSoundVolumePercent));
            set => settings.AddOrUpdateValue(nameof(MetronomeSoundVolumePercent), value);
        }

        /// <summary>
        /// Seeded as 100 and stored independently of the metronome volume, with no clamping on
        /// write.
        /// </summary>
        public int SpeechSynthesisVolumePercent
        {
            get => settings.GetValue<int>(nameof(SpeechSynthesisVolumePercent));
            set => settings.AddOrUpdateValue(nameof(SpeechSynthesisVolumePercent), value);
        }

        /// <summary>
        /// The defaults step seeds ApplicationTheme.Dark cast to int. The setter passes the enum,
        /// and the getter casts the stored int back.
        /// </summary>
        public ApplicationTheme ApplicationTheme
        {
            get => (ApplicationTheme)settings.GetValue<int>(nameof(ApplicationTheme));
            set => settings.AddOrUpdateValue(nameof(ApplicationTheme), value);
        }

        /// <summary>
        /// Seeded as false.
        /// </summary>
        public bool IsAdPersonalizationEnabled
        {
            get => settings.GetValue<bool>(nameof(IsAdPersonalizationEnabled));
            set => settings.AddOrUpdateValue(nameof(IsAdPersonalizationEnabled), value);
        }

        /// <summary>
        /// A read can also write to the store. Callers must handle a null result, and items added
        /// to or removed from the returned list are stored only when the list is assigned back
        /// through the setter.
        /// </summary>
        public List<HardwareKeyboardKeyBindingModel> HardwareKeyboardKeyBindings
        {
            get
            {
                // The stored string is deserialized on every read, so two reads return two
                // separately deserialized lists.
                var result = StaticHelpers.DeserializeObject<List<HardwareKeyboardKeyBindingModel>>(settings.GetValue<string>(nameof(HardwareKeyboardKeyBindings)));

                // When deserialization yields null, the key is reset to an empty string and null
                // is still returned to the caller.
                if (result == null)
                {
                    settings.AddOrUpdateValue(nameof(HardwareKeyboardKeyBindings), string.Empty);
                }

                return result;
            }
            // The whole list is serialized on each assignment and replaces the previous string.
            set => settings.AddOrUpdateValue(nameof(HardwareKeyboardKeyBindings), StaticHelpers.SerializeObject(value));
        }

        /// <summary>
        /// The defaults step seeds ApplicationLanguage.English as an int. Any stored int is cast,
        /// even one outside the named members.
        /// </summary>
        public ApplicationLanguage ApplicationLanguage
        {
            get => (ApplicationLanguage)settings.GetValue<int>(nameof(ApplicationLanguage));
            set => settings.AddOrUpdateValue(nameof(ApplicationLanguage), value);
        }

        /// <summary>
        /// The defaults step seeds RecentWelrazoCloudLogInOrigin.None as an int, and the getter
        /// casts it back.
        /// </summary>
        public RecentWelrazoCloudLogInOrigin RecentWelrazoCloudLogInOrigin
        {
            get => (RecentWelrazoCloudLogInOrigin)settings.GetValue<int>(nameof(RecentWelrazoCloudLogInOrigin));
            set => settings.AddOrUpdateValue(nameof(RecentWelrazoCloudLogInOrigin), value);
        }

        public Guid RecentWelrazoLoopsCloudLogInLoopId
        {
            // Guid.Parse throws on a string that is not a Guid. The default written at startup is
            // Guid.Empty's string form, and the setter stores value.ToString().
            get => Guid.Parse(settings.GetValue<string>(nameof(RecentWelrazoLoopsCloudLogInLoopId)));
            // Guid.ToString uses the standard hyphenated format, which Guid.Parse accepts. A value
            // written here therefore reads back as the same Guid.
            set => settings.AddOrUpdateValue(nameof(RecentWelrazoLoopsCloudLogInLoopId), value.ToString());
        }

        /// <summary>
        /// Seeded as 0. It is a plain int with no bound, and any counting up or resetting is left
        /// to callers.
        /// </summary>
        public int RateAppReminderLaunchCounter
        {
            get => settings.GetValue<int>(nameof(RateAppReminderLaunchCounter));
            set => settings.AddOrUpdateValue(nameof(RateAppReminderLaunchCounter), value);
        }

        public DateTime DeviceApplicationFirstLaunchDate
        {
            // The value is read back as DateTime, in the same type the defaults step writes with
            // DateTime.Now.
            get => settings.GetValue<DateTime>(nameof(DeviceApplicationFirstLaunchDate));
            // The setter overwrites the value without the Contains guard that the defaults step
            // uses. Assigning here replaces the first-launch date.
            set => settings.AddOrUpdateValue(nameof(DeviceApplicationFirstLaunchDate), value);
        }

        /// <summary>
        /// Seeded as false. It is a plain bool key like the other flags.
        /// </summary>
        public bool TODO_REMOVE_HasReadLicenseChangesInfo
        {
            get => settings.GetValue<bool>(nameof(TODO_REMOVE_HasReadLicenseChangesInfo));
            set => settings.AddOrUpdateValue(nameof(TODO_REMOVE_HasReadLicenseChangesInfo), value);
        }


        /// <summary>
        /// Defaults are written here, so a property read on a fresh install finds the key its
        /// getter expects.
        /// </summary>
        public GlobalSettings()
        {
            // Each GlobalSettings constructed resolves the store again and reruns the defaults
            // step. On a second run, every key is already present, so nothing is written.
            settings = DependencyResolver.GetApplicationSettings();

            // This must run after the store is resolved and before any getter is used. Getters
            // such as the Guid one need a stored value in the expected format.
            InitializeApplicationSettingsDefaultValues();
        }


        /// <summary>
        /// Each key is written only when it is absent. Values the user already changed survive
        /// every launch, and a key added to this list is filled in for existing installs too.
        /// </summary>
        void InitializeApplicationSettingsDefaultValues()
        {
            // Each block reads and writes only its own key, so the order of the blocks does not
            // affect the result.
            if (!settings.Contains(nameof(IsDeviceCameraSetupDefaulted)))
            {
                // A bool literal is written so that the getter's GetValue<bool> finds a bool under
                // this key.
                settings.AddOrUpdateValue(nameof(IsDeviceCameraSetupDefaulted), false);
            }

            if (!settings.Contains(nameof(IsDeviceCameraSetupScanned)))
            {
                settings.AddOrUpdateValue(nameof(IsDeviceCameraSetupScanned), false);
            }

            if (!settings.Contains(nameof(IsSamplePlaylistCreated)))
            {
                settings.AddOrUpdateValue(nameof(IsSamplePlaylistCreated), false);
            }

            if (!settings.Contains(nameof(IsRecordingEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsRecordingEnabled), false);
            }

            if (!settings.Contains(nameof(IsRecordingUnprocessedAudioEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsRecordingUnprocessedAudioEnabled), false);
            }

            if (!settings.Contains(nameof(IsRecordingAudioOnly)))
            {
                settings.AddOrUpdateValue(nameof(IsRecordingAudioOnly), false);
            }

            // The bool settings seeded as true are this one, IsSpeechSynthesisEnabled,
            // IsQuickRecordingEnablingAllowed, IsQuickCameraChangingAllowed,
            // IsQuickSpeechSynthesisEnablingAllowed and IsPracticeReminderEnabled. All other bool
            // flags start as false.
            if (!settings.Contains(nameof(IsScreenSleepBlocked)))
            {
                settings.AddOrUpdateValue(nameof(IsScreenSleepBlocked), true);
            }

            if (!settings.Contains(nameof(IsSpeechSynthesisEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsSpeechSynthesisEnabled), true);
            }

            if (!settings.Contains(nameof(IsSpeechForTitlesEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsSpeechForTitlesEnabled), false);
            }

            if (!settings.Contains(nameof(IsSpeechForRecordingConfirmationEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsSpeechForRecordingConfirmationEnabled), false);
            }

            if (!settings.Contains(nameof(IsQuickRecordingEnablingAllowed)))
            {
                settings.AddOrUpdateValue(nameof(IsQuickRecordingEnablingAllowed), true);
            }

            if (!settings.Contains(nameof(IsQuickCameraChangingAllowed)))
            {
                settings.AddOrUpdateValue(nameof(IsQuickCameraChangingAllowed), true);
            }

            if (!settings.Contains(nameof(IsQuickRecordingExposureCompensationAllowed)))
            {
                settings.AddOrUpdateValue(nameof(IsQuickRecordingExposureCompensationAllowed), false);
            }

            if (!settings.Contains(nameof(IsQuickSpeechSynthesisEnablingAllowed)))
            {
                settings.AddOrUpdateValue(nameof(IsQuickSpeechSynthesisEnablingAllowed), true);
            }

            if (!settings.Contains(nameof(IsQuickMetronomeSoundsVolumeChangingAllowed)))
            {
                settings.AddOrUpdateValue(nameof(IsQuickMetronomeSoundsVolumeChangingAllowed), false);
            }

            if (!settings.Contains(nameof(IsQuickSoundsBalanceChangingAllowed)))
            {
                settings.AddOrUpdateValue(nameof(IsQuickSoundsBalanceChangingAllowed), false);
            }

            if (!settings.Contains(nameof(IsPracticeReminderEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsPracticeReminderEnabled), true);
            }

            // Int literals are written for int-backed keys, matching the GetValue<int> reads in
            // their getters.
            if (!settings.Contains(nameof(PendingSynchronizationWelrazoPoints)))
            {
                settings.AddOrUpdateValue(nameof(PendingSynchronizationWelrazoPoints), 0);
            }

            if (!settings.Contains(nameof(WelrazoCloudSynchronizedWelrazoPoints)))
            {
                settings.AddOrUpdateValue(nameof(WelrazoCloudSynchronizedWelrazoPoints), 0);
            }

            if (!settings.Contains(nameof(HasPendingClaimAchievements)))
            {
                settings.AddOrUpdateValue(nameof(HasPendingClaimAchievements), false);
            }

            // TotalSeconds is a double, and the cast to int matches the GetValue<int> in the
            // getter.
            if (!settings.Contains(nameof(RemainingOfflineTimeSeconds)))
            {
                // The default is 30 minutes stored as whole seconds: 30 * 60 = 1800.
                settings.AddOrUpdateValue(nameof(RemainingOfflineTimeSeconds), (int)TimeSpan.FromMinutes(30).TotalSeconds);
            }

            if (!settings.Contains(nameof(RecordingPathUri)))
            {
                // An empty string is stored rather than a serialized object. The getter then
                // deserializes whatever StaticHelpers returns for empty input.
                settings.AddOrUpdateValue(nameof(RecordingPathUri), string.Empty);
            }

            // Like RecordingPathUri, this key starts as an empty string and not as a serialized
            // model. A first read passes that empty string to the deserializer.
            if (!settings.Contains(nameof(RecordingSettings)))
            {
                settings.AddOrUpdateValue(nameof(RecordingSettings), string.Empty);
            }

            if (!settings.Contains(nameof(PreferredMicrophoneSelection)))
            {
                // This default is passed as the enum itself, while some defaults below are cast to
                // int. The getter always reads the value back through GetValue<int>.
                settings.AddOrUpdateValue(nameof(PreferredMicrophoneSelection), PreferredMicrophoneSelection.None);
            }

            if (!settings.Contains(nameof(PreferredFocusMode)))
            {
                // The enum is passed uncast here, as with the microphone default above. The getter
                // reads it back through an int cast.
                settings.AddOrUpdateValue(nameof(PreferredFocusMode), PreferredFocusMode.Continous);
            }

            if (!settings.Contains(nameof(RecordingExposureCompensation)))
            {
                // The enum is passed uncast here as well, unlike the int-cast defaults for
                // balance, theme, language and log-in origin.
                settings.AddOrUpdateValue(nameof(RecordingExposureCompensation), RecordingExposureCompensation.Default);
            }

            if (!settings.Contains(nameof(IsOnboardingTutorialDialogDisabled)))
            {
                settings.AddOrUpdateValue(nameof(IsOnboardingTutorialDialogDisabled), false);
            }

            if (!settings.Contains(nameof(IsEditPlaylistlDialogDisabled)))
            {
                settings.AddOrUpdateValue(nameof(IsEditPlaylistlDialogDisabled), false);
            }

            if (!settings.Contains(nameof(IsPracticeChartsDialogDisabled)))
            {
                settings.AddOrUpdateValue(nameof(IsPracticeChartsDialogDisabled), false);
            }

            if (!settings.Contains(nameof(IsPracticeLoopsDialogDisabled)))
            {
                settings.AddOrUpdateValue(nameof(IsPracticeLoopsDialogDisabled), false);
            }

            if (!settings.Contains(nameof(IsAchievementsDialogDisabled)))
            {
                settings.AddOrUpdateValue(nameof(IsAchievementsDialogDisabled), false);
            }

            // Both tempo defaults, here and for practice mode, are 120.
            if (!settings.Contains(nameof(SimpleMetronomeStoredTempo)))
            {
                settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredTempo), 120);
            }

            if (!settings.Contains(nameof(SimpleMetronomeStoredMeterNumerator)))
            {
                // The default meter is 8/8. It pairs with the eight-character beat pattern below:
                // one character per beat of the numerator.
                settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredMeterNumerator), 8);
            }

            if (!settings.Contains(nameof(SimpleMetronomeStoredMeterDenominator)))
            {
                settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredMeterDenominator), 8);
            }

            if (!settings.Contains(nameof(SimpleMetronomeStoredBeatPattern)))
            {
                // Eight characters, matching the default numerator of 8. A changed numerator
                // default needs a pattern of the same length.
                settings.AddOrUpdateValue(nameof(SimpleMetronomeStoredBeatPattern), "31212121");
            }

            if (!settings.Contains(nameof(PracticeModeStoredTempo)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredTempo), 120);
            }

            if (!settings.Contains(nameof(PracticeModeStoredMeterNumerator)))
            {
                // Same 8/8 default as the simple metronome, kept separate so practice mode can
                // diverge.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredMeterNumerator), 8);
            }

            if (!settings.Contains(nameof(PracticeModeStoredMeterDenominator)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredMeterDenominator), 8);
            }

            if (!settings.Contains(nameof(PracticeModeStoredBeatPattern)))
            {
                // Eight characters, matching the practice-mode numerator default of 8.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredBeatPattern), "31212121");
            }

            if (!settings.Contains(nameof(MetronomeMarkerReadingOffset)))
            {
                // This default of 0 lies inside the 0..4 range its setter enforces.
                settings.AddOrUpdateValue(nameof(MetronomeMarkerReadingOffset), 0);
            }

            if (!settings.Contains(nameof(ComplexMetronomeCountInLoops)))
            {
                // This default of 0 lies inside the 0..4 range its setter enforces.
                settings.AddOrUpdateValue(nameof(ComplexMetronomeCountInLoops), 0);
            }

            if (!settings.Contains(nameof(FastForwardRewindAmount)))
            {
                // This default of 3 lies inside the 1..10 range its setter enforces.
                settings.AddOrUpdateValue(nameof(FastForwardRewindAmount), 3);
            }

            if (!settings.Contains(nameof(IsPlaylistMetronomeAutostartEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsPlaylistMetronomeAutostartEnabled), false);
            }

            if (!settings.Contains(nameof(MetronomeBpmChangeStep)))
            {
                // This default of 1 is the lowest value its setter allows.
                settings.AddOrUpdateValue(nameof(MetronomeBpmChangeStep), 1);
            }

            if (!settings.Contains(nameof(PracticeModeStoredTempoModifier)))
            {
                // The practice tempo modifier starts at 10, and its trigger value and unit index
                // start at 4 and 1.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredTempoModifier), 10);
            }

            if (!settings.Contains(nameof(PracticeModeStoredTempoModifierTriggerValue)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredTempoModifierTriggerValue), 4);
            }

            if (!settings.Contains(nameof(PracticeModeStoredTempoModifierUnitIndex)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredTempoModifierUnitIndex), 1);
            }

            if (!settings.Contains(nameof(PracticeModeStoredRandomMinimumTempo)))
            {
                // The minimum is written before the maximum in this method, but each is written
                // only if its own key is absent.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredRandomMinimumTempo), 100);
            }

            if (!settings.Contains(nameof(PracticeModeStoredRandomMaximumTempo)))
            {
                // The random range defaults to 100..200, with the minimum below the maximum.
                // Nothing here keeps that order when either value is set later.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredRandomMaximumTempo), 200);
            }

            if (!settings.Contains(nameof(PracticeModeStoredMetronomeMuteTriggerValueUnitIndex)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredMetronomeMuteTriggerValueUnitIndex), 1);
            }

            if (!settings.Contains(nameof(PracticeModeStoredMetronomeMuteDurationUnitIndex)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredMetronomeMuteDurationUnitIndex), 1);
            }

            if (!settings.Contains(nameof(PracticeModeStoredBarMuteDuration)))
            {
                // Bar mute duration and trigger both start at 4 and are stored as separate keys.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredBarMuteDuration), 4);
            }

            if (!settings.Contains(nameof(PracticeModeStoredBarMuteTrigger)))
            {
                settings.AddOrUpdateValue(nameof(PracticeModeStoredBarMuteTrigger), 4);
            }

            if (!settings.Contains(nameof(PracticeModeStoredNoteMuterProbability)))
            {
                // This is stored as a plain int with no clamping. The default of 25 is read as a
                // percentage only by its users.
                settings.AddOrUpdateValue(nameof(PracticeModeStoredNoteMuterProbability), 25);
            }

            if (!settings.Contains(nameof(MetronomeSoundKeyForCowbell)))
            {
                // Sound keys are stored as plain strings and must match the names the sound loader
                // knows.
                settings.AddOrUpdateValue(nameof(MetronomeSoundKeyForCowbell), "Cowbell 05");
            }

            if (!settings.Contains(nameof(MetronomeSoundKeyForAccent)))
            {
                // The accent and helper defaults are distinct sound keys, so the two sounds differ
                // on a fresh install.
                settings.AddOrUpdateValue(nameof(MetronomeSoundKeyForAccent), "Click 05");
            }

            if (!settings.Contains(nameof(MetronomeSoundKeyForHelper)))
            {
                settings.AddOrUpdateValue(nameof(MetronomeSoundKeyForHelper), "Click 06");
            }

            if (!settings.Contains(nameof(MetronomeSoundBalance)))
            {
                // Enum defaults are stored as their int value, so the int-based getter can cast
                // them back.
                settings.AddOrUpdateValue(nameof(MetronomeSoundBalance), (int)MetronomeSoundBalance.Center);
            }

            if (!settings.Contains(nameof(MetronomeSoundVolumePercent)))
            {
                // Both volume defaults are 100, and neither setter clamps.
                settings.AddOrUpdateValue(nameof(MetronomeSoundVolumePercent), 100);
            }

            if (!settings.Contains(nameof(SpeechSynthesisVolumePercent)))
            {
                settings.AddOrUpdateValue(nameof(SpeechSynthesisVolumePercent), 100);
            }

            if (!settings.Contains(nameof(ApplicationTheme)))
            {
                // The theme default is cast to int like the other enum defaults that follow.
                settings.AddOrUpdateValue(nameof(ApplicationTheme), (int)ApplicationTheme.Dark);
            }

            if (!settings.Contains(nameof(IsAdPersonalizationEnabled)))
            {
                settings.AddOrUpdateValue(nameof(IsAdPersonalizationEnabled), false);
            }

            if (!settings.Contains(nameof(HardwareKeyboardKeyBindings)))
            {
                // An empty string is stored as the default. The getter writes empty back whenever
                // deserialization yields null.
                settings.AddOrUpdateValue(nameof(HardwareKeyboardKeyBindings), string.Empty);
            }

            if (!settings.Contains(nameof(ApplicationLanguage)))
            {
                // The enum is cast to int so that the int cast in the getter recovers
                // ApplicationLanguage.English.
                settings.AddOrUpdateValue(nameof(ApplicationLanguage), (int)ApplicationLanguage.English);
            }

            if (!settings.Contains(nameof(RecentWelrazoCloudLogInOrigin)))
            {
                settings.AddOrUpdateValue(nameof(RecentWelrazoCloudLogInOrigin), (int)RecentWelrazoCloudLogInOrigin.None);
            }

            if (!settings.Contains(nameof(RecentWelrazoLoopsCloudLogInLoopId)))
            {
                // The string form of Guid.Empty is stored so that Guid.Parse in the getter
                // receives a valid Guid string on first read.
                settings.AddOrUpdateValue(nameof(RecentWelrazoLoopsCloudLogInLoopId), Guid.Empty.ToString());
            }

            if (!settings.Contains(nameof(RateAppReminderLaunchCounter)))
            {
                // The launch counter starts at 0 on a fresh install only. An existing count is
                // left untouched.
                settings.AddOrUpdateValue(nameof(RateAppReminderLaunchCounter), 0);
            }

            if (!settings.Contains(nameof(DeviceApplicationFirstLaunchDate)))
            {
                // This is local time at first launch. Because of the Contains check it is recorded
                // only once per install.
                settings.AddOrUpdateValue(nameof(DeviceApplicationFirstLaunchDate), DateTime.Now);
            }

            if (!settings.Contains(nameof(TODO_REMOVE_HasReadLicenseChangesInfo)))
            {
                // Seeded as false, like the other flags that start off.
                settings.AddOrUpdateValue(nameof(TODO_REMOVE_HasReadLicenseChangesInfo), false);
            }
        }
    }
}
