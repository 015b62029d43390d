/*
 * Logs elapsed times to the console for named stopwatches kept in a thread-safe static dictionary.
 */
using System.Collections.Concurrent;
using System;
using System.Diagnostics;

namespace PelnoTra.Helpers
{
    public static class Profiler
    {
        static readonly ConcurrentDictionary<string, Stopwatch> watches
            = new ConcurrentDictionary<string, Stopwatch>();

        /// <summary>
        /// Tags by runtime type name, so all instances of one type share a stopwatch and Stop needs
        /// that name.
        /// </summary>
        public static void Start(object view)
        {
            Start(view.GetType().Name);
        }

        public static void Start(string tag)
        {
            Console.WriteLine("Starting Stopwatch {0}", tag);
            // Replaces any earlier watch for the tag.
            var watch = watches[tag] = new Stopwatch();
			
            watch.Start();
        }

        public static void Stop(string tag)
        {
            Stopwatch watch;
            // An unknown tag logs nothing.
            if (watches.TryGetValue(tag, out watch))
            {
                Console.WriteLine("Stopwatch {0} took {1}", tag, watch.Elapsed);
            }
        }
    }
}
