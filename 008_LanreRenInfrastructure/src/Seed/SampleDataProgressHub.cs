/*
 * Tracks sample-data jobs in a process-wide dictionary of SampleDataProgressState keyed by job id.
 * Start creates a job, Report updates it while it runs, and Complete or Fail finish it. Get
 * returns the shared state object itself, so readers see later changes.
 */
using System.Collections.Concurrent;
namespace LanreRen.Infrastructure.Seed
{
    public static class SampleDataProgressHub
    {
        /// <summary>
        /// Ids match ignoring case. Entries stay after a job ends, so Get keeps answering for
        /// finished jobs.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SampleDataProgressState> Jobs = new ConcurrentDictionary<string, SampleDataProgressState>(StringComparer.OrdinalIgnoreCase);
        public static string Start()
        {
            // The N format gives 32 hex digits without hyphens.
            string jobId = Guid.NewGuid().ToString("N");
            SampleDataProgressHub.Jobs[jobId] = new SampleDataProgressState
            {
                JobId = jobId,
                Percent = 0,
                Step = "\u0628\u062F\u0621 \u0627\u0644\u062A\u062D\u0645\u064A\u0644..."
            };
            return jobId;
        }
        public static void Report(string jobId, int percent, string step)
        {
            // Report, Complete and Fail ignore unknown job ids, and Get returns null for them.
            if (!SampleDataProgressHub.Jobs.TryGetValue(jobId, out var state))
            {
                return;
            }
            // Running progress is clamped to 0 through 99, so 120 becomes 99 and only Complete
            // shows 100.
            state.Percent = Math.Clamp(percent, 0, 99);
            state.Step = step;
        }
        public static void Complete(string jobId, object result, string? message = null)
        {
            if (!SampleDataProgressHub.Jobs.TryGetValue(jobId, out var state))
            {
                return;
            }
            state.Percent = 100;
            state.Step = message ?? "\u0627\u0643\u062A\u0645\u0644";
            state.Done = true;
            state.Result = result;
            state.Message = message;
        }
        public static void Fail(string jobId, string message)
        {
            // Fail marks the job done with an error but leaves Percent at its last reported value.
            if (SampleDataProgressHub.Jobs.TryGetValue(jobId, out var state))
            {
                state.Error = true;
                state.Done = true;
                state.Message = message;
                state.Step = "\u0641\u0634\u0644 \u0627\u0644\u062A\u062D\u0645\u064A\u0644";
            }
        }
        public static SampleDataProgressState? Get(string jobId)
        {
            if (!SampleDataProgressHub.Jobs.TryGetValue(jobId, out var state))
            {
                return null;
            }
            return state;
        }
    }
}
