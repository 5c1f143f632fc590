/*
 * Times named blocks of work with stopwatches kept in one static dictionary. Each elapsed time is
 * written to the Rhino command line when its timer stops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Rhino;

namespace SpacePlanner
{
    public class PerformanceAnalyzer
    {
        private static readonly Dictionary<string, Stopwatch> Timers = new Dictionary<string, Stopwatch>();

        public static void Start(string identifier)
        {
            var stopwatch = new Stopwatch();
            // Starting an identifier that is already running replaces its stopwatch and discards
            // the earlier timing.
            Timers[identifier] = stopwatch;
            stopwatch.Start();
        }

        public static TimeSpan Stop(string identifier)
        {
            if (!Timers.ContainsKey(identifier))
            {
                throw new InvalidOperationException($"No timer found with identifier {identifier}.");
            }

            Timers[identifier].Stop();
            var elapsed = Timers[identifier].Elapsed;
            Timers.Remove(identifier);

            RhinoApp.WriteLine($"[PerformanceAnalyzer] {identifier} took {elapsed.TotalMilliseconds} ms.");

            return elapsed;
        }

        public static void Analyze(string identifier, Action actionToMeasure)
        {
            Start(identifier);
            // If the action throws, Stop is skipped and the timer stays in the dictionary until
            // that identifier starts again.
            actionToMeasure();
            Stop(identifier);
        }
    }
}
