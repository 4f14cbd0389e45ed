// Stand-in for the maker's framework library (Agent.Common), which no registry serves.
using System;
using System.Threading;

namespace Agent.Common
{
    /// <summary>
    /// Runs an action again after an exception, up to a number of tries.
    /// </summary>
    public static class RetryHelper
    {
        /// <summary>
        /// Runs method; after an exception it waits timeoutMilliseconds and tries again. The last
        /// exception is rethrown once maxTries tries have failed.
        /// </summary>
        public static void RetryOnException(Action method, int maxTries, int timeoutMilliseconds)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    method();
                    return;
                }
                catch (Exception)
                {
                    if (attempt >= maxTries)
                        throw;
                    Thread.Sleep(timeoutMilliseconds);
                }
            }
        }
    }
}
