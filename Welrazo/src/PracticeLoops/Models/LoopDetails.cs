/*
 * Full model of a practice loop as built by the details mapper. It holds identity, naming and
 * pricing fields, the length as a TimeSpan, the metronome configuration, audio track settings,
 * per-language descriptions, preview length, and arrays of tag and binary file ids.
 */
using Welrazo.PracticeLoops.Models.AudioTrackMetronomeSettings;
using Welrazo.PracticeLoops.Models.MetronomeSequences;
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopDetails
    {
        #region Properties

        public Guid Id { get; set; }

        public DateTime CreationDate { get; set; }

        public string ShareId { get; set; }

        public string Name { get; set; }

        public byte PriceTier { get; set; }

        public TimeSpan CalculatedLength { get; set; }

        public PracticeLoopsMetronome MetronomeConfiguration { get; set; }

        public PracticeLoopsAudioTrackMetronomeSettings AudioTrackMetronomeSettings { get; set; }

        public LoopDescriptions Descriptions { get; set; }

        public LoopPreviewLength PreviewLength { get; set; }

        public Guid[] TagIds { get; set; }

        public Guid[] BinaryFileIds { get; set; }

        public string LoopVendorDisplayName { get; set; }

        #endregion
    }
}
