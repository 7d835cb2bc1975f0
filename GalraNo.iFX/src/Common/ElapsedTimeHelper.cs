using System.Diagnostics;

namespace GalraNo.iFX.Common
{
    /// <summary>
    /// Measures durations with the high resolution timer.
    /// </summary>
    public static class ElapsedTimeHelper
    {
        /// <summary>The current timer value, to pass to ElapsedTime later.</summary>
        public static long StartTimer()
        {
            return Stopwatch.GetTimestamp();
        }

        /// <summary>Milliseconds since the given StartTimer value.</summary>
        public static double ElapsedTime(long startTime)
        {
            return (Stopwatch.GetTimestamp() - startTime) * 1000.0 / Stopwatch.Frequency;
        }
    }
}
