/*
 * Handles metronomes whose practice loops or audio tracks are missing: loops are downloaded with
 * progress messages sent to a callback, and tracks are picked through a separate async call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welrazo.Models;

namespace Welrazo.LocalServices
{
    public interface IMissingAudioTracksPicker
    {
        Task DownloadMissingPracticeLoopsAsync(IEnumerable<MetronomeModel> metronomesMissingPracticeLoops, Action<string> progressMessagesCallback);

        Task TryPickMissingAudioTracks(IEnumerable<MetronomeModel> metronomesMissingAudioTracks);
    }
}
