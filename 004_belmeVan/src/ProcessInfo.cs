using System;
using System.Globalization;

namespace belmeVan
{
    /// <summary>
    /// One program of the service's result, parsed from "&lt;process id&gt;,&lt;CPU usage %&gt;", for
    /// example "4312,7.5". XML2DATA fills in the window title, file name and window handle.
    /// </summary>
    public class ProcessInfo
    {
        public ProcessInfo(string item)
        {
            string[] fields = item.Split(',');
            ID = Convert.ToInt32(fields[0], CultureInfo.InvariantCulture);
            CPUUsage = Convert.ToDouble(fields[1], CultureInfo.InvariantCulture);
        }

        public int ID { get; set; }

        public double CPUUsage { get; set; }

        public string MainWindowTitle { get; set; }

        public string FileName { get; set; }

        public int Handle { get; set; }
    }
}
