/*
 * Wraps Android TextToSpeech to speak text and to render text into PCM samples in memory.
 * Initialize creates the engine, and the engine later calls OnInit. OnInit picks the language from
 * the SetLocale string, builds the shared speak parameters from Volume and Pan, and marks the
 * engine ready, so SetLocale and Pan must be set before that point. RenderUtterance synthesizes to
 * a temp WAV file and waits for a progress callback or a 10 s timeout. It then reads the format
 * with MediaExtractor and returns the samples after the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Widget;
using DroidContextHolder;
using Java.Util;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Shared.PlatformComponents.TextToSpeech.Models;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.TextToSpeech.SpeechEngine))]

namespace Shared.PlatformComponents.Droid.TextToSpeech
{
    public class SpeechEngine : UtteranceProgressListener, ISpeechEngine, Android.Speech.Tts.TextToSpeech.IOnInitListener
    {
        #region Constants

        /// <summary>
        /// Android takes volume as a fraction from 0 to 1, so the 0–100 Volume is scaled against
        /// this value.
        /// </summary>
        private const float MaxVolume = 1.0f;
        /// <summary>
        /// Length of a canonical WAV header, skipped when copying the samples.
        /// </summary>
        private const int WaveMetadataLengthBytes = 44;
        private const int SpeechRenderingTimeoutMilliseconds = 10000;
        /// <summary>
        /// Utterance id used only for renderings, so the progress callbacks can tell them apart
        /// from spoken text.
        /// </summary>
        private const string RenderingUtteranceId = "render";

        #endregion

        #region Instance fields

        private Android.Speech.Tts.TextToSpeech _engine;
        private string _locale;
        private bool _isInitialized;
        /// <summary>
        /// Built in OnInit and null until then, which the Volume setter checks for.
        /// </summary>
        private IDictionary<string, string> _speakParameters;
        private int _volume;
        /// <summary>
        /// Pending result of the current rendering; only one rendering is tracked at a time.
        /// </summary>
        private TaskCompletionSource<bool> _utteranceRenderingToFileTask;
        private System.Timers.Timer _speechToStreamExportTimeoutTimer;

        public int Pan { get; set; }
        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                // Changing Volume after initialization rewrites the stored parameter, so the next
                // Speak call uses the new value.
                _volume = value;
                if (_speakParameters != null && _speakParameters.ContainsKey("volume"))
                {
                    _speakParameters["volume"] = GetAndroidParamVolumeString();
                }
            }
        }

        #endregion
        
        #region ISpeechEngine implementation

        public void Initialize()
        {
            _engine = new Android.Speech.Tts.TextToSpeech(ContextHolder.FormsContext, this);
        }

        public void OnInit([GeneratedEnum] Android.Speech.Tts.OperationResult status)
        {
            if (status == Android.Speech.Tts.OperationResult.Success)
            {
                // Matches the stored string as LANGUAGE_COUNTRY, ignoring case. For example,
                // "en-US" from SetLocale becomes "en_US" and matches the locale with language "en"
                // and country "US". A string with only a language never matches, because locales
                // without a country are skipped.
                var localeOfLocalizedEngine = Java.Util.Locale.GetAvailableLocales().FirstOrDefault(a =>
                        !string.IsNullOrEmpty(a.Country) && !string.IsNullOrEmpty(a.Language) &&
                        _locale.ToUpper() == a.Language.ToUpper() + "_" + a.Country.ToUpper());

                // Only a full Available result is accepted; any other result falls back to the
                // device's default locale.
                if (localeOfLocalizedEngine != null
                    && _engine.IsLanguageAvailable(localeOfLocalizedEngine) == Android.Speech.Tts.LanguageAvailableResult.Available)
                {
                    _engine.SetLanguage(localeOfLocalizedEngine);
                }
                else
                {
                    _engine.SetLanguage(Locale.Default);
                }

                _speakParameters = new Dictionary<string, string>();
                _speakParameters.Add("volume", GetAndroidParamVolumeString());

                // A Pan of 0 adds no pan entry at all.
                if (Pan != 0)
                {
                    _speakParameters.Add("pan", Pan.ToString());
                }

                // Spoken utterances share this id; renderings use their own id, so OnDone can tell
                // them apart.
                _speakParameters.Add("utteranceId", "Welrazo");
                // The listener is this object, so OnDone and OnError below receive progress for
                // both spoken utterances and renderings.
                _engine.SetOnUtteranceProgressListener(this);
                _isInitialized = true;
            }
            else
            {
                // A failed init leaves the engine unready: Speak shows the toast instead, and
                // RenderUtterance returns null.
                _isInitialized = false;
            }
        }
        
        public void SetLocale(string current)
        {
            // Only hyphens are changed, so "pt-BR" becomes "pt_BR". A null argument throws.
            _locale = current.Replace("-", "_");
        }

        public void Speak(string text)
        {
            if (_isInitialized)
            {
                // QueueMode.Flush drops anything still queued or being spoken, so each call
                // interrupts the one before.
                _engine?.Speak(text, QueueMode.Flush, _speakParameters);
            }
            else
            {
                // RunOnUiThread lets the toast be shown no matter which thread Speak runs on.
                ContextHolder.FormsContext?.RunOnUiThread(() => Toast.MakeText(ContextHolder.FormsContext,
                    ContextHolder.FormsContext.GetString(Resource.String.uninitialized_engine), ToastLength.Long).Show());
            }
        }
        
        public async Task<RenderedUtteranceData> RenderUtterance(string text)
        {
            if (!_isInitialized) return null;

            // GetTempFileName creates an empty file for the engine to write to. The file is
            // deleted on both the failure path and the success path.
            var tempFilePath = Path.GetTempFileName();
            var success = await RenderUtteranceToFileAsync(text, tempFilePath).ConfigureAwait(false);

            // False comes from OnError or from the 10 s timeout.
            if (!success)
            {
                File.Delete(tempFilePath);
                return null;
            }

            var audioExtractor = new MediaExtractor();
            await audioExtractor.SetDataSourceAsync(tempFilePath).ConfigureAwait(false);
            // Track 0 is read as the audio track; its format supplies the sample rate, the channel
            // count and the PCM encoding.
            var audioFormat = audioExtractor.GetTrackFormat(0);

            var sampleRate = audioFormat.GetInteger("sample-rate");
            var channelCount = audioFormat.GetInteger("channel-count");
            var encodingType = audioFormat.GetInteger("pcm-encoding");

            using (var fileStream = File.OpenRead(tempFilePath))
            {
                // Samples start after the 44-byte header: a 32,044-byte file yields 32,000 bytes.
                // BitDepth is 8 for encoding 3, 16 for encoding 2, and 0 for anything else.
                var rawData = CopyStreamToArray(fileStream, WaveMetadataLengthBytes);
                var resultingData = new RenderedUtteranceData()
                {
                    UtteranceBuffer = rawData,
                    ChannelCount = channelCount,
                    SampleRate = sampleRate,
                    BitDepth = encodingType == 3 ? 8 : encodingType == 2 ? 16 : 0
                };
                
                File.Delete(tempFilePath);
                return resultingData;
            }
        }

        #endregion

        #region Private helper methods

        private string GetAndroidParamVolumeString()
        {
            // Volume 75 gives 0.75. Replace turns a comma decimal separator into a point, since
            // some cultures format the value as "0,75".
            return ((Volume * MaxVolume) / 100).ToString().Replace(",", ".");
        }
        
        private Task<bool> RenderUtteranceToFileAsync(string text, string tempFilePath)
        {
            _utteranceRenderingToFileTask = new TaskCompletionSource<bool>();
            // The shared parameters are copied, so setting the rendering id does not change the id
            // used by Speak.
            var renderParameters = new Dictionary<string, string>(_speakParameters);
            renderParameters["utteranceId"] = RenderingUtteranceId;
            // SynthesizeToFile only queues the work. The result arrives later through OnDone or
            // OnError, or the timer ends the wait.
            _engine?.SynthesizeToFile(text, renderParameters, tempFilePath);
            RunTimeoutTask();

            return _utteranceRenderingToFileTask.Task;
        }

        /// <summary>
        /// One timer is created lazily and reused. Stop followed by Start restarts the full 10 s
        /// for each rendering, and AutoReset false makes it fire only once.
        /// </summary>
        private void RunTimeoutTask()
        {
            if (_speechToStreamExportTimeoutTimer == null)
            {
                _speechToStreamExportTimeoutTimer = new System.Timers.Timer(SpeechRenderingTimeoutMilliseconds);
                _speechToStreamExportTimeoutTimer.AutoReset = false;
                _speechToStreamExportTimeoutTimer.Elapsed += SpeechToStreamExportTimeoutTimer_Elapsed;
            }

            _speechToStreamExportTimeoutTimer.Stop();
            _speechToStreamExportTimeoutTimer.Start();
        }

        /// <summary>
        /// Runs on a pool thread. The IsCompleted check together with TrySetResult means a late
        /// timeout does not change a rendering that already finished.
        /// </summary>
        private void SpeechToStreamExportTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_utteranceRenderingToFileTask != null && !_utteranceRenderingToFileTask.Task.IsCompleted)
            {
                _utteranceRenderingToFileTask.TrySetResult(false);
            }
        }

        /// <summary>
        /// Length minus offset sets the array size, so a file shorter than the offset gives a
        /// negative size and throws.
        /// </summary>
        private static byte[] CopyStreamToArray(FileStream stream, int offset)
        {
            byte[] bufferBytes = new byte[stream.Length - offset];
            stream.Position = offset;

            for (int i = 0; i < bufferBytes.Length; i++)
            {
                bufferBytes[i] = (byte)stream.ReadByte();
            }

            return bufferBytes;
        }

        #endregion

        #region Overrides


        public override void OnStart(string utteranceId)
        {
        }

        public override void OnDone(string utteranceId)
        {
            if (_utteranceRenderingToFileTask == null || utteranceId != RenderingUtteranceId) return;
            // Plain Speak calls are ignored; TrySetResult makes a repeat on a completed
            // source harmless.
            _utteranceRenderingToFileTask.TrySetResult(true);
        }

        /// <summary>
        /// Uses the same filter as OnDone; a failed rendering resolves to false, and
        /// RenderUtterance then deletes the temp file.
        /// </summary>
        public override void OnError(string utteranceId)
        {
            if (_utteranceRenderingToFileTask == null || utteranceId != RenderingUtteranceId) return;
            _utteranceRenderingToFileTask.TrySetResult(false);
        }

        /// <summary>
        /// Releases the Java peer, then stops and shuts down the engine. Setting the engine to null
        /// makes later Speak calls do nothing, although _isInitialized stays true.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();

            _engine?.Stop();
            _engine?.Shutdown();
            _engine = null;
        }

        #endregion
    }
}
