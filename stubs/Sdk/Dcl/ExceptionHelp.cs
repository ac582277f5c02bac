// Stand-in for the SDK's Dcl exception reporting (ExceptionHelp) and debug console (DclConsole).
using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Debug console: writes lines to standard output.
    /// </summary>
    public static class DclConsole
    {
        public static void WriteLine(string text)
        {
            Console.Out.WriteLine(text);
        }

        /// <summary>
        /// Writes a formatted line; a format that does not fit its arguments is written as it is.
        /// </summary>
        public static void WriteLine(string format, params object[] args)
        {
            string text;
            try
            {
                text = string.Format(format, args);
            }
            catch (FormatException)
            {
                text = format;
            }
            Console.Out.WriteLine(text);
        }
    }

    /// <summary>
    /// Central exception reporting: each call writes one line "[source] where: message" through
    /// DclConsole. Only ReThrowException throws (the exception it was given).
    /// </summary>
    public static class ExceptionHelp
    {
        /// <summary>
        /// Logs an exception that was handled; never throws.
        /// </summary>
        public static void TraceHandledSystemExceptions(object source, string where, Exception ex)
        {
            Report(source, where, ex, null);
        }

        /// <summary>
        /// Logs an exception that was handled, with a note; never throws.
        /// </summary>
        public static void TraceHandledSystemExceptions(object source, string where, Exception ex, string note)
        {
            Report(source, where, ex, note);
        }

        /// <summary>
        /// Logs an unexpected exception; never throws.
        /// </summary>
        public static void GenerateException(object source, string where, Exception ex)
        {
            Report(source, where, ex, null);
        }

        /// <summary>
        /// Logs the exception and throws it again.
        /// </summary>
        public static void ReThrowException(object source, string where, Exception ex)
        {
            Report(source, where, ex, null);
            if (ex != null)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Logs an exception caught in a UI handler; never throws.
        /// </summary>
        public static void HandleException(object source, string where, Exception ex)
        {
            Report(source, where, ex, null);
        }

        private static void Report(object source, string where, Exception ex, string note)
        {
            try
            {
                string name = source == null ? "?" : (source as string ?? source.GetType().Name);
                string message = ex == null ? "(no exception)" : ex.Message;
                string line = string.Format("[{0}] {1}: {2}", name, where, message);
                if (!string.IsNullOrEmpty(note))
                {
                    line += " (" + note + ")";
                }
                DclConsole.WriteLine(line);
            }
            catch (Exception)
            {
            }
        }
    }
}
