/*
 * Appends timestamped lines to a text log. A Log keeps only the file name and program name. Each
 * Write opens the file for appending, writes one line and closes it, so no handle stays open
 * between entries. Callers go through the static LogWrite, which does nothing when the Log is
 * null, so a disabled log is just a null reference.
 */
using System;
using System.IO;

namespace WMIControl
{
    public enum LogType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Log Class
    /// 用法
    /// 第一個參數設定Log輸出的檔名
    /// 第二個參數設定程式名稱
    /// </summary>
    public class Log
    {
        #region Variables
        // Variables
        private StreamWriter file;
        private string projectName;
        private string logFileName;
        #endregion

        #region Constructor

        // Constructor
        public Log(string logFileName, string projectName)
        {
            this.projectName = projectName;
            this.logFileName = logFileName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// 如果目前log指到null值，不做任何事，反之，則執行。
        /// 不需要每次都指到object
        /// </summary>
        /// <param name="functionName">輸入指出你寫那個function的log</param>
        public static void LogWrite(Log log, LogType logType, string functionName, string message)
        {
            if (log == null)
                return;

            log.Write(logType, functionName, message);
        }

        /// <summary>
        /// write to log file
        /// format [Time] | [Project Name] | [Function Name] | [Type]  [Message]
        /// EX> 2014/4/10 下午 12:57:58 | Library | GetSensorData | [ERROR] HWiNFO Shared Memory is not found
        /// </summary>
        private void Write(LogType logType, string functionName, string message)
        {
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
                default:
                    break;
            }

            DateTime dt = DateTime.Now;
            // Opening with append set to true creates the file if it is missing and adds to its
            // end otherwise. The file field is replaced on every call.
            file = new StreamWriter(logFileName, true);
            file.WriteLine(dt.ToString() + " | " + projectName + " | " + functionName + " | " + type + " " + message);
            file.Flush();
            file.Close();
        }
        #endregion
    }
}
