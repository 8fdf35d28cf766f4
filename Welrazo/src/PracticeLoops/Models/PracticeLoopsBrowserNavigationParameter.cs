/*
 * Immutable argument for navigating to the loops browser. It carries the loop id and the origin of
 * the navigation, and both are fixed at construction because the properties are get-only.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class PracticeLoopsBrowserNavigationParameter
    {
        #region Properties

        public Guid LoopId { get; }
        public PracticeLoopsBrowserNavigationOrigin PracticeLoopsBrowserNavigationOrigin { get; }
        #endregion

        #region Constructor

        public PracticeLoopsBrowserNavigationParameter(Guid loopId, PracticeLoopsBrowserNavigationOrigin practiceLoopsBrowserNavigationOrigin)
        {
            LoopId = loopId;
            PracticeLoopsBrowserNavigationOrigin = practiceLoopsBrowserNavigationOrigin;
        }
        #endregion
    }
}
