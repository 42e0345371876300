// Stand-in for the logger of the host desktop program's framework, which is outside this project: writes to Trace.
// The second spelling of the root namespace hands on to the first.
using System.Diagnostics;

namespace Razer.Synapse3.Logging
{
    public static class RzLogger
    {
        public static void WriteLine(string message) => Trace.WriteLine(message);

        public static void WriteLogs(string message) => Trace.WriteLine(message);

        public static void Error(string message) => Trace.TraceError(message);
    }
}

namespace Ixtelin.Synapse3.Logging
{
    public static class RzLogger
    {
        public static void WriteLine(string message) => Razer.Synapse3.Logging.RzLogger.WriteLine(message);

        public static void Error(string message) => Razer.Synapse3.Logging.RzLogger.Error(message);
    }
}
