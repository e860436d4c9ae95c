/*
 * Appends timestamped lines to a text file, one per call, in the form "time | project | function |
 * [TYPE] message". Each line is flushed at once, so it reaches the file immediately. The file
 * stays open from construction until Close.
 */
using System;
using System.IO;

namespace belmeVan
{
    public enum LogType
    {
        Info,
        Warning,
        Error
    }

    public class Log
    {
        private StreamWriter file;
        private string projectName;
        public Log(string logFileName, string projectName)
        {
            this.projectName = projectName;
            // true opens in append mode, keeping earlier content and creating the file if it is
            // absent.
            file = new StreamWriter(logFileName, true);
        }

        public void Close()
        {
            this.file.Close();
        }

        /// <summary>
        /// Static entry point, so callers holding a null Log can call it without checking; nothing
        /// is written then.
        /// </summary>
        public static void LogWrite(Log log, LogType logType, string functionName, string message)
        {
            if (log == null)
                return;
            log.Write(logType, functionName, message);
        }

        private void Write(LogType logType, string functionName, string message)
        {
            // A LogType outside the three cases leaves the tag empty.
            String type = "";
            switch (logType)
            {
                case LogType.Info:
                    type = "[INFO]";
                    break;
                case LogType.Warning:
                    type = "[WARNING]";
                    break;
                case LogType.Error:
                    type = "[ERROR]";
                    break;
            }
            DateTime date = System.DateTime.Now;
            // DateTime.ToString uses the current culture's date and time format.
            this.file.WriteLine(date.ToString() + " | " +
                projectName + " | " +
                functionName + " | " + 
                type + " " + message);
            this.file.Flush();
        }
    }
}
