/*
 * Summary form of a loop. It has the same identity, price tier, length, tags and vendor name as
 * LoopDetails, but a single Description string in place of per-language texts and a
 * FirstSequenceTempo value in place of the full metronome configuration.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopHeader
    {
        #region Properties

        public Guid Id { get; set; }

        public DateTime CreationDate { get; set; }

        public string ShareId { get; set; }

        public string Name { get; set; }

        public byte PriceTier { get; set; }

        public TimeSpan CalculatedLength { get; set; }

        public int FirstSequenceTempo { get; set; }

        public string Description { get; set; }

        public Guid[] TagIds { get; set; }

        public string LoopVendorDisplayName { get; set; }

        #endregion
    }
}
