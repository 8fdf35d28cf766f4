/*
 * Declares a disposable text-to-speech engine with pan and volume, a locale setter, direct
 * speaking, and async rendering of text into an audio buffer.
 */
using System;
using System.Threading.Tasks;
using Shared.PlatformComponents.TextToSpeech.Models;

namespace Shared.PlatformComponents.TextToSpeech.Interfaces
{
    public interface ISpeechEngine : IDisposable
    {
        int Pan { get; set; }
        int Volume { get; set; }

        void Initialize();
        void SetLocale(string current);
        void Speak(string text);
        Task<RenderedUtteranceData> RenderUtterance(string text);
    }
}
