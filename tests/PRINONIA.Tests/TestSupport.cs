using System;
using System.Threading;
using Xunit;

// The tests share static stores (settings, the service database, the connection manager), so
// they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRINONIA.Tests
{
    static class TestSupport
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Waits up to five seconds for a condition that background work makes true.</summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
