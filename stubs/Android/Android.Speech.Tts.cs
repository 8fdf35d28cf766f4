// Stand-in for the Android host: the text-to-speech engine the Android parts call. Speaking
// prints the text; synthesizing writes a silent WAV whose length grows with the text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Util;

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Error = -1,
        Success = 0
    }

    public enum LanguageAvailableResult
    {
        Available = 0,
        CountryAvailable = 1,
        CountryVarAvailable = 2
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1
    }

    public abstract class UtteranceProgressListener : Java.Lang.Object
    {
        public abstract void OnStart(string utteranceId);

        public abstract void OnDone(string utteranceId);

        public abstract void OnError(string utteranceId);
    }

    public class TextToSpeech : Java.Lang.Object
    {
        private const int SampleRate = 22050;
        private const int MillisecondsPerCharacter = 60;

        private UtteranceProgressListener _listener;

        /// <summary>
        /// The engine is ready at once; OnInit arrives through the main thread, as on Android.
        /// </summary>
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // The context is unused and the status is always Success, where Android reports Error
            // when no engine can start.
            new Handler(Looper.MainLooper).Post(() => listener?.OnInit(OperationResult.Success));
        }

        public LanguageAvailableResult IsLanguageAvailable(Locale loc)
        {
            // Every locale counts as available, where Android answers from the installed voice
            // data.
            return LanguageAvailableResult.Available;
        }

        public LanguageAvailableResult SetLanguage(Locale loc)
        {
            return LanguageAvailableResult.Available;
        }

        public OperationResult SetOnUtteranceProgressListener(UtteranceProgressListener listener)
        {
            _listener = listener;
            return OperationResult.Success;
        }

        public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
        {
            // The queue mode is ignored, and the listener gets OnStart and OnDone straight away on
            // a pool thread rather than around playback.
            Console.WriteLine("[speech] " + text);
            var utteranceId = UtteranceId(@params);
            Task.Run(() =>
            {
                _listener?.OnStart(utteranceId);
                _listener?.OnDone(utteranceId);
            });
            return OperationResult.Success;
        }

        /// <summary>
        /// Writes 16-bit mono PCM silence, 60 ms per character, with a 44-byte WAV header.
        /// </summary>
        public OperationResult SynthesizeToFile(string text, IDictionary<string, string> @params, string filename)
        {
            var utteranceId = UtteranceId(@params);
            Task.Run(() =>
            {
                try
                {
                    _listener?.OnStart(utteranceId);
                    Android.Media.SilentWav.Write(filename, SampleRate, (text ?? string.Empty).Length * MillisecondsPerCharacter);
                    _listener?.OnDone(utteranceId);
                }
                catch (IOException)
                {
                    _listener?.OnError(utteranceId);
                }
            });
            return OperationResult.Success;
        }

        public OperationResult Stop()
        {
            return OperationResult.Success;
        }

        public void Shutdown()
        {
            _listener = null;
        }

        private static string UtteranceId(IDictionary<string, string> @params)
        {
            return @params != null && @params.TryGetValue("utteranceId", out var id) ? id : null;
        }

        public interface IOnInitListener : IJavaObject
        {
            void OnInit(OperationResult status);
        }
    }
}
