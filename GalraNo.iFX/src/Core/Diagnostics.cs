using System;
using System.Collections.Concurrent;
using System.Threading;

namespace GalraNo.iFX.Core
{
    /// <summary>
    /// A set of named diagnostic metrics (the host's or one session's).
    /// </summary>
    public interface IDiagnosticInstance
    {
        /// <summary>The process or session the metrics describe.</summary>
        string Name { get; }

        /// <summary>The metric of that name; created at zero on first use.</summary>
        DiagnosticMetric this[string metricName] { get; }
    }

    /// <summary>
    /// One diagnostic value: a counter or a gauge.
    /// </summary>
    public sealed class DiagnosticMetric
    {
        private long bits;

        public double Value
        {
            get { return BitConverter.Int64BitsToDouble(Interlocked.Read(ref bits)); }
            set { Interlocked.Exchange(ref bits, BitConverter.DoubleToInt64Bits(value)); }
        }

        public void Increment()
        {
            Add(1);
        }

        public void Decrement()
        {
            Add(-1);
        }

        /// <summary>Adds the amount atomically.</summary>
        public void Add(double amount)
        {
            long seen, next;
            do
            {
                seen = Interlocked.Read(ref bits);
                next = BitConverter.DoubleToInt64Bits(BitConverter.Int64BitsToDouble(seen) + amount);
            }
            while (Interlocked.CompareExchange(ref bits, next, seen) != seen);
        }
    }

    internal sealed class DiagnosticInstance : IDiagnosticInstance
    {
        private readonly ConcurrentDictionary<string, DiagnosticMetric> metrics = new ConcurrentDictionary<string, DiagnosticMetric>();

        public DiagnosticInstance(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public DiagnosticMetric this[string metricName]
        {
            get { return metrics.GetOrAdd(metricName, n => new DiagnosticMetric()); }
        }
    }

    /// <summary>
    /// The host's metrics.
    /// </summary>
    public sealed class HostMetrics
    {
        private readonly IDiagnosticInstance instance;

        internal HostMetrics(IDiagnosticInstance instance)
        {
            this.instance = instance;
        }

        /// <summary>Service hosts opened.</summary>
        public DiagnosticMetric ServiceHostCount { get { return instance["ServiceHostCount"]; } }

        /// <summary>Live sessions: raised when a session is created, lowered when its diagnostics are disposed.</summary>
        public DiagnosticMetric SessionCount { get { return instance["SessionCount"]; } }

        /// <summary>Sum of the sizes of the live sessions.</summary>
        public DiagnosticMetric TotalSessionSize { get { return instance["TotalSessionSize"]; } }
    }

    /// <summary>
    /// Holds the host process's diagnostics once Start has run.
    /// </summary>
    public static class HostDiagnosticsManager
    {
        private static readonly HostMetrics none = new HostMetrics(new DiagnosticInstance(string.Empty));

        /// <summary>The host's metrics; null until Start.</summary>
        public static IDiagnosticInstance HostDiagnostics { get; private set; }

        /// <summary>The host's named metrics (detached, unrecorded ones before Start).</summary>
        public static HostMetrics Metrics { get; private set; } = none;

        /// <summary>Starts fresh diagnostics for the named host process.</summary>
        public static void Start(string processName)
        {
            var instance = new DiagnosticInstance(processName);
            Metrics = new HostMetrics(instance);
            HostDiagnostics = instance;
        }
    }

    /// <summary>
    /// One session's diagnostics: live service instances and the operations they ran.
    /// </summary>
    public sealed class SessionDiagnosticsManager : IDisposable
    {
        public SessionDiagnosticsManager(string sessionId)
        {
            SessionDiagnostics = new DiagnosticInstance(sessionId);
        }

        public IDiagnosticInstance SessionDiagnostics { get; private set; }

        /// <summary>A service instance was created in the session.</summary>
        public void OnServiceStart(string serviceName)
        {
            SessionDiagnostics["ServiceCount"].Increment();
            SessionDiagnostics[serviceName + ".ServiceCount"].Increment();
        }

        /// <summary>A service instance ended after the given milliseconds.</summary>
        public void OnServiceEnd(string serviceName, double elapsedMilliseconds)
        {
            SessionDiagnostics["ServiceCount"].Decrement();
            SessionDiagnostics[serviceName + ".ServiceCount"].Decrement();
            SessionDiagnostics[serviceName + ".ServiceTime"].Add(elapsedMilliseconds);
        }

        /// <summary>An operation of the service ended after the given milliseconds.</summary>
        public void OnOperationEnd(string serviceName, double elapsedMilliseconds)
        {
            SessionDiagnostics["OperationCount"].Increment();
            SessionDiagnostics[serviceName + ".OperationCount"].Increment();
            SessionDiagnostics[serviceName + ".OperationTime"].Add(elapsedMilliseconds);
        }

        /// <summary>The session ended: lowers the host's live session count.</summary>
        public void Dispose()
        {
            if (HostDiagnosticsManager.HostDiagnostics != null)
            {
                HostDiagnosticsManager.Metrics.SessionCount.Decrement();
            }
        }
    }
}
