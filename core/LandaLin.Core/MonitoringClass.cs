/*
 * Keeps process-wide counters for the reset-password page. Every instance adds to the same static
 * totals through Interlocked, so no counts are lost when requests run at once. For example, three
 * calls taking 100, 150 and 200 ticks leave Calls at 3 and ResponseTicks at 450.
 */
using System.Threading;

namespace LandaLin.Core
{
    /// <summary>Counts the reset-password page's calls and successes and adds up their response times.</summary>
    public class MonitoringClass
    {
        private static long calls;
        private static long successes;
        private static long responseTicks;

        /// <summary>
        /// Interlocked.Read keeps a 64-bit read whole, even in a 32-bit process.
        /// </summary>
        public static long Calls { get { return Interlocked.Read(ref calls); } }
        public static long Successes { get { return Interlocked.Read(ref successes); } }
        public static long ResponseTicks { get { return Interlocked.Read(ref responseTicks); } }

        public void AccountResetPasswordCall()
        {
            Interlocked.Increment(ref calls);
        }

        public void AccountResetPasswordSuccessCall()
        {
            Interlocked.Increment(ref successes);
        }

        public void AccountResetPasswordResponseTime(long ticks)
        {
            // Adds to a running sum, not an average; the unit is whatever the caller measured.
            Interlocked.Add(ref responseTicks, ticks);
        }
    }
}
