/*
 * Mutable progress record for one sample-data job: Done marks completion or failure, Error marks
 * failure, and Complete fills Result.
 */
using System.Collections.Concurrent;
namespace LanreRen.Infrastructure.Seed
{
    public sealed class SampleDataProgressState
    {
        public string JobId { get; init; } = "";
        public int Percent { get; set; }
        public string Step { get; set; } = "";
        public bool Done { get; set; }
        public bool Error { get; set; }
        public string? Message { get; set; }
        public object? Result { get; set; }
    }
}
