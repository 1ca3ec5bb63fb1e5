/*
 * Formats log messages with an optional category and exception chain and writes them through a
 * platform console writer, filtered by a level and an output held in static fields. Every public
 * Log*Message overload passes a fixed level to one private method, which rejects Off, drops
 * messages that do not pass the configured level, builds CRLF-separated text and hands it to the
 * output switch. The level and output are process-wide state set through the LogLevel and
 * LogOutput properties, so setting them once changes every later call from any caller.
 */
using System;
using System.Text;
using VelneNia.DependencyInterfaces;
using Xamarin.Forms;

namespace VelneNia.Utilities
{
    /// <summary>
    /// Class that implements a simple logger class for the application.
    /// </summary>
    public class Logger
    {
        #region Private static attributes

        /// <summary>
        /// Current log level.
        /// </summary>
        private static LogLevel _logLevel = LogLevel.Off;

        /// <summary>
        /// Current log output.
        /// </summary>
        private static LogOutput _logOutput = LogOutput.None;

        #endregion

        #region Private instance methods

        #region DisplaySerializedMessage

        /// <summary>
        /// Displays the given serialized message.
        /// </summary>
        /// <param name="serializedMessage">Serialized message.</param>
        private static void DisplaySerializedMessage(string serializedMessage)
        {
            // Only the Console output writes anything; None, and any output value without a case
            // here, discard the message.
            switch (_logOutput)
            {
                #region LogOutput.None

                case LogOutput.None:
                    // Nothing should be generated.
                    break;

                #endregion

                #region LogOutput.Console

                case LogOutput.Console:
                    // The console writer is looked up from DependencyService on each call, so a
                    // platform IConsoleWriter has to be registered for Console output to write.
                    IConsoleWriter consoleWriter = DependencyService.Get<IConsoleWriter>();
                    consoleWriter.WriteLine(serializedMessage);
                    break;

                #endregion
            }
        }

        #endregion

        #region SerializeException

        /// <summary>
        /// Serializes the given exception returning a human readable string containing
        /// the error message.
        /// </summary>
        /// <param name="exception">Exception to be serialized.</param>
        /// <returns>A human readable string containing the information of the given
        /// exception.</returns>
        private static string SerializeException(Exception exception)
        {
            StringBuilder serializedMessage = new StringBuilder();

            // Walks the InnerException chain from the outermost exception inward, appending a
            // Source, Message and Stack trace block for each; an exception with one inner
            // exception gives two blocks, and a null exception gives an empty string.
            for (; exception != null; exception = exception.InnerException)
            {
                serializedMessage.Append(string.Format("\r\nSource: {0}", exception.Source));
                serializedMessage.Append(string.Format("\r\nMessage: {0}", exception.Message));
                serializedMessage.Append(string.Format("\r\nStack trace: {0}\r\n", exception.StackTrace));
            }

            // Always return the accumulated serialized message.
            return serializedMessage.ToString();
        }

        #endregion

        #region LogMessage

        /// <summary>
        /// Shared by every public overload; category, message and exception are each optional and
        /// are left out of the text when null.
        /// </summary>
        private static void LogMessage(LogLevel logLevel, string category, string message,
            Exception exception)
        {
            // Off is refused as a message level with an ArgumentOutOfRangeException before any
            // filtering, so no message can be logged at Off.
            if (LogLevel.Off == logLevel)
            {
                throw new ArgumentOutOfRangeException("logLevel", "Log level cannot be equal to LogLevel.Off.");
            }

            // Log next messages only when the configure log level is lower
            // or equal than the message log level.
            if (_logLevel <= logLevel)
            {
                StringBuilder serializedMessage = new StringBuilder();

                // For LogErrorMessage("Sync", "Timeout") the text becomes "Log level: Error",
                // "Category: Sync" and "Message: Timeout", each entry preceded by CRLF so it
                // starts on its own line.
                serializedMessage.Append(string.Format("\r\nLog level: {0}",
                    logLevel));

                if (category != null)
                {
                    serializedMessage.Append(string.Format("\r\nCategory: {0}", category));
                }

                if (message != null)
                {
                    serializedMessage.Append(string.Format("\r\nMessage: {0}", message));
                }

                if (exception != null)
                {
                    // The exception section has its own header line, followed by the blocks built
                    // by SerializeException.
                    serializedMessage.Append(string.Format("\r\nException:\r\n{0}",
                        SerializeException(exception)));
                }

                DisplaySerializedMessage(serializedMessage.ToString());
            }
        }

        #endregion

        #endregion

        #region Public class constructors

        /// <summary>
        /// Private constructor that prevents instantiation of this class.
        /// </summary>
        private Logger()
        {
        }

        #endregion

        #region Public static properties

        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        public static LogLevel LogLevel
        {
            get { return _logLevel; }
            // The setter stores any value without checks, and the next log call filters against
            // it.
            set { _logLevel = value; }
        }

        /// <summary>
        /// Gets or sets the log output.
        /// </summary>
        public static LogOutput LogOutput
        {
            get { return _logOutput; }
            // A new output applies from the next message on.
            set { _logOutput = value; }
        }

        #endregion

        #region Public static methods

        #region LogDebugMessage

        /// <summary>
        /// Each level has three overloads that differ only in which of category and exception they
        /// pass as null; all of them go through LogMessage with the level named in the method.
        /// </summary>
        public static void LogDebugMessage(string category, string message, Exception exception)
        {
            LogMessage(LogLevel.Debug, category, message, exception);
        }

        public static void LogDebugMessage(string category, string message)
        {
            LogMessage(LogLevel.Debug, category, message, null);
        }

        public static void LogDebugMessage(string message)
        {
            LogMessage(LogLevel.Debug, null, message, null);
        }

        #endregion

        #region LogInfoMessage

        public static void LogInfoMessage(string category, string message, Exception exception)
        {
            LogMessage(LogLevel.Info, category, message, exception);
        }

        public static void LogInfoMessage(string category, string message)
        {
            LogMessage(LogLevel.Info, category, message, null);
        }

        public static void LogInfoMessage(string message)
        {
            LogMessage(LogLevel.Info, null, message, null);
        }

        #endregion

        #region LogWarnMessage

        public static void LogWarnMessage(string category, string message, Exception exception)
        {
            LogMessage(LogLevel.Warn, category, message, exception);
        }

        public static void LogWarnMessage(string category, string message)
        {
            LogMessage(LogLevel.Warn, category, message, null);
        }

        public static void LogWarnMessage(string message)
        {
            LogMessage(LogLevel.Warn, null, message, null);
        }

        #endregion

        #region LogErrorMessage

        public static void LogErrorMessage(string category, string message, Exception exception)
        {
            LogMessage(LogLevel.Error, category, message, exception);
        }

        public static void LogErrorMessage(string category, string message)
        {
            LogMessage(LogLevel.Error, category, message, null);
        }

        public static void LogErrorMessage(string message)
        {
            LogMessage(LogLevel.Error, null, message, null);
        }

        #endregion

        #region LogFatalMessage

        /// <summary>
        /// Fatal messages pass the same filter as the other levels, so they are written only when
        /// the configured level allows them and the output is Console.
        /// </summary>
        public static void LogFatalMessage(string category, string message, Exception exception)
        {
            LogMessage(LogLevel.Fatal, category, message, exception);
        }

        public static void LogFatalMessage(string category, string message)
        {
            LogMessage(LogLevel.Fatal, category, message, null);
        }

        public static void LogFatalMessage(string message)
        {
            LogMessage(LogLevel.Fatal, null, message, null);
        }

        #endregion

        #endregion
    }
}
