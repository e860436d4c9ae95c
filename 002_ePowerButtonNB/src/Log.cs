/*
 * Appends timestamped, tagged lines to a text file. The constructor opens the file once, the
 * static LogWrite forwards to Write unless the log is null, and Write formats and flushes each
 * line.
 */
using System;
using System.IO;

namespace ePowerButton_NB
{
    public class Log
    {
        private System.IO.StreamWriter file; 
        private String projectName;

        //Constructor
        public Log(String logFileName, String projectName)
        {
            this.projectName = projectName;
            file = new System.IO.StreamWriter(logFileName, true); //true indicate to Append
        }

        public void Close()
        {           
            file.Close();
        }

        public static void LogWrite(Log log, LogType logType, String functionName, String message)
        {
            // A null log turns logging into a no-op, so callers can pass an unset logger.
            if(log == null)
                return;

            log.Write(logType, functionName, message);
        }        

        private void Write(LogType logType, String functionName, String message)
        {
            // Any LogType value outside the three cases leaves the tag empty.
            String strLogType = "";

            switch (logType)
            {
                case LogType.Info:
                    strLogType = "[INFO]";
                    break;

                case LogType.Warning:
                    strLogType = "[WARNING]";
                    break;

                case LogType.Error:
                    strLogType = "[ERROR]";
                    break;
 
            }

            System.DateTime currentTime = System.DateTime.Now;
            // For example, Info from Init with message started yields "<local time> |
            // <projectName> | Init | [INFO] started".
            file.WriteLine(currentTime.ToString() + " | " + projectName + " | " + functionName + " | " + strLogType   + " " + message);
            // Flushing after every line gets each entry out of the writer's buffer even if Close
            // is never called.
            file.Flush();
            
        }
    }

    public enum LogType
    {
        Info,
        Warning,
        Error
    } 
}
