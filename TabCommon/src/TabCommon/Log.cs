/*
 * Formats each message as local time to the millisecond, the category in brackets, and the text,
 * then passes it to Trace.WriteLine. Where it appears depends on the configured trace listeners.
 */
using System;
using System.Diagnostics;

namespace TabCommon
{
    /// <summary>
    /// One line per message with time and category, written through System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        public static void Api(string _message) => Write("API", _message);

        public static void Broadcast(string _message) => Write("Broadcast", _message);

        public static void Encryption(string _message) => Write("Encryption", _message);

        public static void Error(string _message) => Write("Error", _message);

        public static void Events(string _message) => Write("Events", _message);

        public static void Statemachine(string _message) => Write("Statemachine", _message);

        public static void Exception(string _message) => Write("Exception", _message);

        /// <summary>
        /// A null exception logs the category with an empty message instead of failing.
        /// </summary>
        public static void Exception(Exception _exception) => Write("Exception", _exception?.ToString());

        private static void Write(string _category, string _message)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{_category}] {_message}");
        }
    }
}
