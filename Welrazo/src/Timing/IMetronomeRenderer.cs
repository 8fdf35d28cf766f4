/*
 * Declares a disposable renderer, generic over its sample type, that holds three sample arrays,
 * the target player's frame rate, channels and samples per frame channel, plus a current tick, and
 * returns one tick's samples per RenderNextTick call.
 */
using System;

namespace Welrazo.Timing
{
    public interface IMetronomeRenderer<TSample> : IDisposable
    {
        #region Properties

        TSample[] CowbellSamples { get; set; }

        TSample[] AccentSamples { get; set; }

        TSample[] HelperSamples { get; set; }

        int TargetPlayerFrameRate { get; set; }

        int TargetPlayerSamplesPerFrameChannel { get; set; }

        int TargetPlayerChannels { get; set; }

        MetronomeRendererMetronomeSettings MetronomeSettings { get; }

        int CurrentMetronomeTick { get; set; }

        int CurrentTickSamplesCount { get; }
        #endregion

        #region Methods

        void RefreshRendererState();

        TSample[] RenderNextTick();
        #endregion
    }
}
