/*
 * A tag with an id, a display name and an integer order used for listing.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class LoopTag
    {
        #region Properties

        public Guid Id { get; set; }

        public int DisplayOrder { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
