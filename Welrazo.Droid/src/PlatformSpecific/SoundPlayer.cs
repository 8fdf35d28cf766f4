/*
 * Loads and plays the three metronome sounds, Cowbell, Accent and Helper, through one Android
 * SoundPool. The caller sets the three key properties and then calls Initialize, which creates the
 * pool and loads one sample per type. ReloadSound replaces one type's sample after its key
 * changes, and Play looks up the stored sample id. A key either names a bundled raw resource or,
 * when it starts with custom_, a file under UserSounds in the personal folder; if loading that
 * file throws, a built-in click is used instead. Dispose releases the pool, after which Initialize
 * must run again before Play works.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Media;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.SoundPlayer))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class SoundPlayer : ISoundPlayer
    {
        /// <summary>
        /// Marks a user sound key: LoadSound strips it and puts the per-type prefix in its place,
        /// so the Accent key custom_beat.wav becomes the file a_beat.wav.
        /// </summary>
        private const string CustomSoundFileNamePrefix = "custom_";

        /// <summary>
        /// Holds the SoundPool sample id for each loaded type; Dictionary.Add throws on a second
        /// entry for the same type, which is why ReloadSound removes the old entry first.
        /// </summary>
        private IDictionary<MetronomeSoundType, int> _loadedSounds;
        /// <summary>
        /// Shared by every load and play, and null before Initialize and after Dispose.
        /// </summary>
        private SoundPool _soundPool;

        /// <summary>
        /// The keys are read only while a sound is loaded, so changing one has no effect until
        /// ReloadSound or Initialize runs for that type.
        /// </summary>
        public string CowbellSoundKey { get; set; }
        public string AccentSoundKey { get; set; }
        public string HelperSoundKey { get; set; }

        /// <summary>
        /// Keys must be set before this call, because each LoadSound call below reads them.
        /// </summary>
        public void Initialize()
        {
            _loadedSounds = new Dictionary<MetronomeSoundType, int>();
            // Up to three streams can play at the same time on the music stream, and 0 is the
            // sample-rate converter quality.
            _soundPool = new SoundPool(3, Stream.Music, 0);

            LoadSound(MetronomeSoundType.Cowbell);
            LoadSound(MetronomeSoundType.Accent);
            LoadSound(MetronomeSoundType.Helper);
        }

        /// <summary>
        /// Resolves the key for the type, then loads either the matching built-in resource or the
        /// custom file. A key that is null, or that matches no built-in key and lacks the custom_
        /// prefix, adds nothing. A later Play of that type then throws KeyNotFoundException, or
        /// InvalidOperationException if no type was loaded at all.
        /// </summary>
        private void LoadSound(MetronomeSoundType metronomeSound)
        {
            string soundKey = null;
            switch (metronomeSound)
            {
                case MetronomeSoundType.Cowbell:
                    soundKey = CowbellSoundKey;
                    break;

                case MetronomeSoundType.Accent:
                    soundKey = AccentSoundKey;
                    break;

                case MetronomeSoundType.Helper:
                    soundKey = HelperSoundKey;
                    break;

                default:
                    // Only the three known types have keys, so any other value throws.
                    throw new System.NotSupportedException();
            }

            // A switch on a string compares by value against the MetronomeSoundKeys constants; a
            // null key matches no case and falls through to the custom check.
            switch (soundKey)
            {
                case MetronomeSoundKeys.BassDrum01:
                    // Each built-in key loads one raw resource with priority 1 and stores the
                    // returned sample id.
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_bass_drum_01, 1));
                    break;

                case MetronomeSoundKeys.BassDrum02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_bass_drum_02, 1));
                    break;

                case MetronomeSoundKeys.Beep:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_beep, 1));
                    break;

                case MetronomeSoundKeys.Bongo01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_bongo_01, 1));
                    break;

                case MetronomeSoundKeys.Bongo02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_bongo_02, 1));
                    break;

                case MetronomeSoundKeys.Castanets:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_castanets, 1));
                    break;

                case MetronomeSoundKeys.Clave:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_clave, 1));
                    break;

                case MetronomeSoundKeys.Claves01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_claves_01, 1));
                    break;

                case MetronomeSoundKeys.Claves02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_claves_02, 1));
                    break;

                case MetronomeSoundKeys.Click01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_01, 1));
                    break;

                case MetronomeSoundKeys.Click02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_02, 1));
                    break;

                case MetronomeSoundKeys.Click03:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_03, 1));
                    break;

                case MetronomeSoundKeys.Click04:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_04, 1));
                    break;

                case MetronomeSoundKeys.AccentOld:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558400, 1));
                    break;

                case MetronomeSoundKeys.HelperOld:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558422, 1));
                    break;

                case MetronomeSoundKeys.AccentOldQuiet:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558401, 1));
                    break;

                case MetronomeSoundKeys.HelperOldQuiet:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558423, 1));
                    break;

                case MetronomeSoundKeys.Cowbell01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_cowbell_01, 1));
                    break;

                case MetronomeSoundKeys.Cowbell02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_cowbell_02, 1));
                    break;

                case MetronomeSoundKeys.Cowbell03:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_cowbell_03, 1));
                    break;

                case MetronomeSoundKeys.Cowbell04:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_cowbell_04, 1));
                    break;

                case MetronomeSoundKeys.CowbellOld:
                    // The CowbellOld keys load the fifth and sixth cowbell resources.
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_cowbell_05, 1));
                    break;

                case MetronomeSoundKeys.CowbellOldQuiet:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_cowbell_06, 1));
                    break;

                case MetronomeSoundKeys.RimClick01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558434, 1));
                    break;

                case MetronomeSoundKeys.RimClick02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558435, 1));
                    break;

                case MetronomeSoundKeys.RimShot:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, 2131558436, 1));
                    break;

                case MetronomeSoundKeys.SnareHit:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_snare, 1));
                    break;

                case MetronomeSoundKeys.Triangle:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_triangle, 1));
                    break;

                case MetronomeSoundKeys.Hihat01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_hihat_01, 1));
                    break;

                case MetronomeSoundKeys.Hihat02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_hihat_02, 1));
                    break;

                case MetronomeSoundKeys.Hihat03:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_hihat_03, 1));
                    break;

                case MetronomeSoundKeys.HihatOpen:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_hihat_open, 1));
                    break;

                case MetronomeSoundKeys.Maracas:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_maracas, 1));
                    break;

                case MetronomeSoundKeys.MetroClick01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_metro_click_01, 1));
                    break;

                case MetronomeSoundKeys.MetroClick02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_metro_click_02, 1));
                    break;

                case MetronomeSoundKeys.MetronomeBell:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_metronome_bell, 1));
                    break;

                case MetronomeSoundKeys.Ping01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_ping_01, 1));
                    break;

                case MetronomeSoundKeys.Ping02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_ping_02, 1));
                    break;

                case MetronomeSoundKeys.Shaker:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_shaker, 1));
                    break;

                case MetronomeSoundKeys.Stick01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_stick_01, 1));
                    break;

                case MetronomeSoundKeys.Stick02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_stick_02, 1));
                    break;

                case MetronomeSoundKeys.Stick03:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_stick_03, 1));
                    break;

                case MetronomeSoundKeys.Stick04:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_stick_04, 1));
                    break;

                case MetronomeSoundKeys.Tambourine:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_tambourine, 1));
                    break;

                case MetronomeSoundKeys.Woodblock01:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_woodblock_01, 1));
                    break;

                case MetronomeSoundKeys.Woodblock02:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_woodblock_02, 1));
                    break;

                case MetronomeSoundKeys.Woodblock03:
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_woodblock_03, 1));
                    break;
            }

            // Custom keys are handled only after the built-in switch, and the null check keeps
            // StartsWith from being called on a missing key.
            if (soundKey != null && soundKey.StartsWith(CustomSoundFileNamePrefix))
            {
                try
                {
                    // Builds Personal/UserSounds/<type prefix><name>; for Helper with the key
                    // custom_tick.wav, that is UserSounds/h_tick.wav.
                    var userSoundDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "UserSounds", $"{GetFilenamePrefix(metronomeSound)}{soundKey.Substring(CustomSoundFileNamePrefix.Length)}");

                    // This Load overload reads the file by path rather than a packaged resource,
                    // and its id is stored just like a built-in one.
                    _loadedSounds.Add(metronomeSound, _soundPool.Load(userSoundDir, 1));
                }
                catch (System.Exception)
                {
                    // If anything in the custom path throws, each type falls back to its own
                    // built-in click: Cowbell to click 01, Accent to click 02 and Helper to click
                    // 03.
                    switch (metronomeSound)
                    {
                        case MetronomeSoundType.Cowbell:
                            _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_01, 1));
                            break;

                        case MetronomeSoundType.Accent:
                            _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_02, 1));
                            break;

                        case MetronomeSoundType.Helper:
                            _loadedSounds.Add(metronomeSound, _soundPool.Load(Application.Context, Resource.Raw.snd_click_03, 1));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the file name prefix for each type's custom sounds so the three types keep
        /// separate files; the result is only used inside string interpolation.
        /// </summary>
        private object GetFilenamePrefix(MetronomeSoundType metronomeSound)
        {
            switch (metronomeSound)
            {
                case MetronomeSoundType.Cowbell:
                    return "c_";

                case MetronomeSoundType.Accent:
                    return "a_";

                case MetronomeSoundType.Helper:
                    return "h_";

                default:
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Removes the current entry before loading so Add does not throw on the duplicate key;
        /// Initialize must have run first, since the map is used here without a null check.
        /// </summary>
        public void ReloadSound(MetronomeSoundType metronomeSoundType)
        {
            if (_loadedSounds.ContainsKey(metronomeSoundType))
            {
                _loadedSounds.Remove(metronomeSoundType);
            }
            // LoadSound reads the key property again, so the new key must be set before this is
            // called.
            LoadSound(metronomeSoundType);
        }

        public void Play(MetronomeSoundType soundType)
        {
            // The guard only checks that some sound is loaded, not that this type is.
            if (_loadedSounds == null || !_loadedSounds.Any())
            {
                // A Play before Initialize, or after Dispose, ends here.
                throw new System.InvalidOperationException("SoundPlayer needs to be initialized first.");
            }

            // Plays at full left and right volume, with priority 1, no loop and normal rate; the
            // stream id that SoundPool returns is discarded.
            _soundPool.Play(_loadedSounds[soundType], 1.0f, 1.0f, 1, 0, 1f);
        }

        /// <summary>
        /// Releases the pool's native resources and drops both fields. Afterwards Play throws
        /// InvalidOperationException, and a second Dispose throws NullReferenceException on the
        /// null pool.
        /// </summary>
        public void Dispose()
        {
            _soundPool.Release();
            // Release frees the loaded samples first, and Dispose then frees the managed wrapper.
            _soundPool.Dispose();
            _soundPool = null;
            _loadedSounds.Clear();
            _loadedSounds = null;
        }
    }
}
