using System;
using System.Collections.Generic;
using dradaria.agent.framework;

namespace IAMTRemoteStack
{
    /// <summary>
    /// Record of the SOAP calls made to Intel AMT devices: each call is kept (the newest
    /// MaxRecordedCalls of them) and written to the debug log.
    /// </summary>
    public static class AmtDebugForm
    {
        public const int MaxRecordedCalls = 500;

        private static readonly AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(AmtDebugForm)));
        private static readonly List<string> calls = new List<string>();

        /// <summary>
        /// The recorded calls, oldest first, each as "url method(parameters) -> results".
        /// </summary>
        public static string[] RecordedCalls
        {
            get { lock (calls) { return calls.ToArray(); } }
        }

        public static void LogWebCall(string url, string method, object[] parameters, object[] results)
        {
            string call = String.Format("{0} {1}({2}) -> {3}", url, method, Describe(parameters), Describe(results));
            lock (calls)
            {
                if (calls.Count == MaxRecordedCalls)
                {
                    calls.RemoveAt(0);
                }
                calls.Add(call);
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("AMT call: {0}", call);
            }
        }

        /// <summary>
        /// Values joined by ", "; arrays are listed in brackets, null shows as "null".
        /// </summary>
        private static string Describe(object[] values)
        {
            if (values == null)
            {
                return "null";
            }
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                object[] items = values[i] as object[];
                if (values[i] is Array && items == null)
                {
                    items = new object[((Array)values[i]).Length];
                    ((Array)values[i]).CopyTo(items, 0);
                }
                parts[i] = items != null ? "[" + Describe(items) + "]" : (values[i] == null ? "null" : values[i].ToString());
            }
            return String.Join(", ", parts);
        }
    }
}
