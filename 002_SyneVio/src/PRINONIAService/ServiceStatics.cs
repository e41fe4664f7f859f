using System;

using SyneVio;
using SyneVio.Connections;
using SyneVio.Objects;

namespace PRINONIAService
{
    public static class ServiceStatics
    {
        /// <summary>
        /// address is ignored, and only output reaches the console.
        /// </summary>
        public static void DebugOut(string address, string output)
        {
            Console.WriteLine(output);
        }

        /// <summary>
        /// Static variable for checking if we're running on Mono
        /// </summary>
        static bool cachedRunningOnMono = false;
        static bool checkedRunningOnMono = false;
        /// <summary>
        /// Static variable for checking if we're running on Mono
        /// </summary>
        public static bool RunningOnMono
        {
            get
            {
                // Probed once and cached. Concurrent first reads may each probe, but they store
                // the same value.
                if (!checkedRunningOnMono)
                {
                    cachedRunningOnMono = (Type.GetType("Mono.Runtime") != null);
                    checkedRunningOnMono = true;
                }
                return cachedRunningOnMono;
            }
        }

        /// <summary>
        /// All service Data
        /// </summary>
        public static ServiceDataSet Data = new ServiceDataSet(false);

        /// <summary>
        /// Both start as null and must be assigned before use.
        /// </summary>
        public static ConnectionManager Connections = null;
        public static AsteriskListener XmppConnection = null;
        public static bool DebugAsterisk = false;

        public static CallManager Calls = new CallManager();

    }
}
