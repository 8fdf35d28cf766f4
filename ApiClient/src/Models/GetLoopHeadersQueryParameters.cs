/*
 * Filters for GetLoopHeadersAsync. Lang defaults to 'EN', so it is sent unless cleared.
 */
using System;

namespace ApiClient.Models
{
    public sealed class GetLoopHeadersQueryParameters
    {
        public string Lang { get; set; } = "EN";

        public int Skip { get; set; }

        public int Take { get; set; }

        public string Name { get; set; }

        public Guid[] Tags { get; set; }
    }
}
