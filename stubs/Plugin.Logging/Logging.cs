// Stand-in for the Plugin.Logging package (not served here): the Logging overloads the app calls,
// one line per entry with its level and caller, to standard error.
using System;

namespace Plugin.Logging
{
    public static class Logging
    {
        public static void Debug(string message, string caller = null) => Write("DEBUG", message, caller);

        public static void Verbose(string message, string caller = null) => Write("VERBOSE", message, caller);

        public static void Warning(string message, string caller = null) => Write("WARNING", message, caller);

        public static void Error(string message, string caller = null) => Write("ERROR", message, caller);

        public static void Error(string message, Exception exception, string caller = null) => Write("ERROR", $"{message}: {exception}", caller);

        static void Write(string level, string message, string caller) =>
            Console.Error.WriteLine(caller == null ? $"[{level}] {message}" : $"[{level}] {caller}: {message}");
    }
}
