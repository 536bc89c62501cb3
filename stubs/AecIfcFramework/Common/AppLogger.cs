// Stand-in for the IFC framework's logger (Autodesk.Aec.Ifc.Common): AppLogger writes each message
// with its severity to a log file (or standard error when none is set) and keeps a stack of the
// messages of the current run, counting its warnings.
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.Aec.Ifc.Common
{
    public static class LogSeverity
    {
        public enum SeverityLevel { DEBUG, INFO, LOW, MEDIUM, WARNING, ERROR, NONE }
    }

    public static class AppLogger
    {
        #region Fields
        private static readonly object m_lock = new object();
        private static readonly List<string> m_messageStack = new List<string>();
        private static int m_warningCount;
        private static string m_logFile;
        #endregion

        #region Properties
        /// Messages below this level are not written.
        public static LogSeverity.SeverityLevel SeverityLevel { get; set; } = LogSeverity.SeverityLevel.WARNING;
        public static string LogFile { get { return m_logFile; } }
        public static IList<string> MessageStack { get { return m_messageStack; } }
        #endregion

        #region Methods
        public static void SetLogFile(string path, bool append)
        {
            lock (m_lock)
            {
                m_logFile = path;
                if (!append && !string.IsNullOrEmpty(path))
                    File.WriteAllText(path, string.Empty);
            }
        }

        /// Starts a new run: forgets the messages of the previous one.
        public static void startEmptyLogging()
        {
            lock (m_lock)
            {
                m_messageStack.Clear();
                m_warningCount = 0;
            }
        }

        public static int GetMessageStackWarningCount() { return m_warningCount; }

        /// Writes the messages of the run to standard error and empties the stack.
        public static void DumpMessageStack()
        {
            lock (m_lock)
            {
                foreach (string message in m_messageStack)
                    Console.Error.WriteLine(message);
                m_messageStack.Clear();
            }
        }

        public static void Log(string message) { Write(null, message); }
        public static void LogDebug(string message) { Write(LogSeverity.SeverityLevel.DEBUG, message); }
        public static void LogInfo(string message) { Write(LogSeverity.SeverityLevel.INFO, message); }
        public static void LogWarning(string message) { Write(LogSeverity.SeverityLevel.WARNING, message); }
        public static void LogError(string message) { Write(LogSeverity.SeverityLevel.ERROR, message); }
        public static void LogException(Exception ex) { LogException(ex, LogSeverity.SeverityLevel.ERROR); }

        public static void LogException(Exception ex, LogSeverity.SeverityLevel level) { Write(level, ex == null ? "Exception" : ex.GetType().Name + ": " + ex.Message); }

        private static void Write(LogSeverity.SeverityLevel? level, string message)
        {
            lock (m_lock)
            {
                if (level == LogSeverity.SeverityLevel.WARNING || level == LogSeverity.SeverityLevel.ERROR)
                    m_warningCount++;
                if (level.HasValue && level.Value < SeverityLevel)
                    return;
                string line = level.HasValue ? string.Format("{0:u} {1}: {2}", DateTime.Now, level.Value, message) : message;
                if (level.HasValue)
                    m_messageStack.Add(line);
                if (string.IsNullOrEmpty(m_logFile))
                    Console.Error.WriteLine(line);
                else
                    File.AppendAllText(m_logFile, line + Environment.NewLine);
            }
        }
        #endregion
    }
}
