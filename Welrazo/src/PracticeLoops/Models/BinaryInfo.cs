/*
 * Describes one binary file of a loop by its id, file extension and size in bytes.
 */
using System;

namespace Welrazo.PracticeLoops.Models
{
    public sealed class BinaryInfo
    {
        #region Properties

        public Guid FileId { get; set; }

        public string Extension { get; set; }

        public long SizeInBytes { get; set; }
        #endregion
    }
}
