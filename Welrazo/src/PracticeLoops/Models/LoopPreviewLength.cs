/*
 * Preview limits of a loop, given as a count of metronome bars and a count of binary bytes.
 */
namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopPreviewLength
    {
        #region Properties

        public int MetronomeBarsCount { get; set; }

        public long BinaryBytesCount { get; set; }

        #endregion
    }
}
