/*
 * Times a block of code from construction until Dispose, so it is meant for a using block. On
 * Dispose it reports the elapsed milliseconds to the static OnMetricFinalized callback, when one
 * is set. It also logs an information line through a MetricLogger when it was built with a logger
 * or a callback.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

namespace LanvaTro.Common.Metrics
{
    public class SystemMetrics : IDisposable
    {
        #region Public Statics
        /// <summary>
        /// The field is static, so it is shared by every instance in the process; one assignment
        /// collects the timings of all instances.
        /// </summary>
        public static Action<string, long, string> OnMetricFinalized;
        #endregion

        #region Private
        private readonly Stopwatch _sw;
        #endregion

        #region Constructor
        /// <summary>
        /// No MetricLogger is created here, so Dispose reports only through OnMetricFinalized.
        /// </summary>
        public SystemMetrics(string pText)
        {
            Text = pText;
            _sw = new Stopwatch();
            _sw.Start();
        }

        public SystemMetrics(string pToken, string pText, ILogger pLogger)
        {
            Log = new MetricLogger(pToken, pLogger);
            Text = pText;
            _sw = new Stopwatch();
            _sw.Start();
        }

        /// <summary>
        /// The token is null, so GetLogMessage adds no prefix to the logged line.
        /// </summary>
        public SystemMetrics(string methodName, ILogger logger) : this(null, methodName, logger)
        {
        }

        public SystemMetrics(string pToken, string pText, Action<String> logAction)
        {
            Log = new MetricLogger(pToken, logAction);
            Text = pText;
            _sw = new Stopwatch();
            _sw.Start();
        }
        #endregion

        #region Properties
        public MetricLogger Log { get; private set; }
        /// <summary>
        /// Text is read only at Dispose, so a change made inside the timed block is used in the
        /// report.
        /// </summary>
        public string Text { get; set; }
        #endregion

        #region Overrides
        /// <summary>
        /// For example, with Text "Load" and 42 ms elapsed, the callback receives ("Load", 42,
        /// "SystemMetrics::[Load]: Execution Time [42ms]"), and the log gets "Load | Execution Time
        /// [42ms]". A second Dispose reports again with the same elapsed time, because the
        /// stopwatch is already stopped.
        /// </summary>
        public void Dispose()
        {
            _sw.Stop();

            if (OnMetricFinalized.IsNotNull())
                OnMetricFinalized(Text, _sw.ElapsedMilliseconds, $"SystemMetrics::[{Text}]: Execution Time [{_sw.ElapsedMilliseconds}ms]");

            if (Log.IsNotNull())
                Log.Info($"{Text} | Execution Time [{_sw.ElapsedMilliseconds}ms]");
        }
        #endregion

    }
}
