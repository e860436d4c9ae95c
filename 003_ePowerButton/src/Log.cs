using System;
using System.IO;


namespace ePowerButton
{
	public enum LogType
	{
		Info,
		Warning,
		Error
	}

	///////////////////////////////////////////////////////////////////////////////
	// Description : Provide Log Function
	// LogFile line : date time | ProjectName | Function | [TYPE] Message
	///////////////////////////////////////////////////////////////////////////////
	public class Log
    {
        private StreamWriter file;
        private string projectName;

		// Constructor: open (append) the log file
		public Log(string logFileName, string projectName)
		{
			this.projectName = projectName;
			// Opens in append mode and stays open until Close.
			file = new StreamWriter(logFileName, true);
		}


		// Close Log file
		public void Close()
		{
			this.file.Close();
		}


		// Static Write Function, does nothing when logging is disabled
		public static void LogWrite(Log log, LogType logType, string functionName, string message)
		{
			// A null log means logging is off, so callers pass the field without checking it.
			if(log == null) return;

			log.Write(logType, functionName, message);
		}


		/// <summary>
		/// Writes one line such as "&lt;time&gt; | ePowerButton | MainWindow | [INFO] Initialize:
		/// OK" and flushes it at once, so each line is on disk before the next step.
		/// </summary>
		private void Write(LogType logType, string functionName, string message)
		{
			// According Type, set string for different condition
			string type = "";
			switch(logType)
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
			
			// System DateTime
			DateTime dt = DateTime.Now;

			// Write information into Log file
			file.WriteLine(dt.ToString() + " | " + projectName + " | " + functionName + " | " + type + " " + message);

			// Write buffered data to the file right away
			file.Flush();
		}
	}
}
