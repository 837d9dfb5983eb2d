using System;
using System.IO;

namespace TORTEZA.Logger
{
    /// <summary>
    /// Appends timestamped lines to the log file "&lt;source&gt;.log" in the temp folder. All loggers
    /// of a process write under one lock, so lines from several threads do not mix.
    /// </summary>
    public class ExceptionLogger
    {
        private static readonly object m_objLock = new object();
        private string m_strLogFilePath;

        public ExceptionLogger(string p_strSourceName)
        {
            m_strLogFilePath = Path.Combine(Path.GetTempPath(), p_strSourceName + ".log");
        }

        public void LogError(string p_strClassName, string p_strMethodName, Exception p_objException)
        {
            WriteLine("ERROR", p_strClassName + "." + p_strMethodName + ": " + p_objException);
        }

        public void LogError(string p_strClassName, string p_strMethodName, string p_strMessage)
        {
            WriteLine("ERROR", p_strClassName + "." + p_strMethodName + ": " + p_strMessage);
        }

        public void LogInformation(string p_strMessage)
        {
            WriteLine("INFO", p_strMessage);
        }

        public void LogDebug(string p_strMessage)
        {
            WriteLine("DEBUG", p_strMessage);
        }

        private void WriteLine(string p_strLevel, string p_strMessage)
        {
            try
            {
                lock (m_objLock)
                {
                    File.AppendAllText(m_strLogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + p_strLevel + "] " + p_strMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                //Logging must never break the caller.
            }
        }
    }
}
