using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Log class of 001's WMIControl, 002, 003 and 004: "time | project | function | [TYPE] message" lines, on
    /// disk before Close, appended by a second Log, none for a null Log.
    /// </summary>
    public class LogTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N") + ".log");

        public void Dispose()
        {
            File.Delete(path);
        }

        // Reads the file while a writer may still hold it open.
        private string[] ReadLines()
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private static void AssertLine(string line, string project, string function, string tagAndMessage)
        {
            string[] parts = line.Split(" | ");
            Assert.Equal(4, parts.Length);
            Assert.True(DateTime.TryParse(parts[0], out _), "time: " + parts[0]);
            Assert.Equal(project, parts[1]);
            Assert.Equal(function, parts[2]);
            Assert.Equal(tagAndMessage, parts[3]);
        }

        /// <param name="open">a new Log on path</param>
        /// <param name="writeWarning">LogWrite(log, LogType.Warning, function, message)</param>
        /// <param name="writeError">LogWrite(log, LogType.Error, function, message)</param>
        private void CheckLog<T>(string project, Func<T> open, Action<T, string, string> writeWarning, Action<T, string, string> writeError, Action<T> close) where T : class
        {
            T log = open();
            writeWarning(log, "Start", "low battery");
            AssertLine(Assert.Single(ReadLines()), project, "Start", "[WARNING] low battery");
            close(log);

            T second = open();
            writeError(second, "Stop", "failed");
            writeWarning(null, "Stop", "not written");
            close(second);

            string[] lines = ReadLines();
            Assert.Equal(2, lines.Length);
            AssertLine(lines[1], project, "Stop", "[ERROR] failed");
        }

        [Fact]
        public void WMIControl_Log()
        {
            // This Log opens and closes the file on each line: it has no Close.
            CheckLog("WMIControl", () => new WMIControl.Log(path, "WMIControl"),
                (log, function, message) => WMIControl.Log.LogWrite(log, WMIControl.LogType.Warning, function, message),
                (log, function, message) => WMIControl.Log.LogWrite(log, WMIControl.LogType.Error, function, message),
                log => { });
        }

        [Fact]
        public void ePowerButtonNB_Log()
        {
            CheckLog("ePowerButtonNB", () => new ePowerButton_NB.Log(path, "ePowerButtonNB"),
                (log, function, message) => ePowerButton_NB.Log.LogWrite(log, ePowerButton_NB.LogType.Warning, function, message),
                (log, function, message) => ePowerButton_NB.Log.LogWrite(log, ePowerButton_NB.LogType.Error, function, message),
                log => log.Close());
        }

        [Fact]
        public void ePowerButton_Log()
        {
            CheckLog("ePowerButton", () => new ePowerButton.Log(path, "ePowerButton"),
                (log, function, message) => ePowerButton.Log.LogWrite(log, ePowerButton.LogType.Warning, function, message),
                (log, function, message) => ePowerButton.Log.LogWrite(log, ePowerButton.LogType.Error, function, message),
                log => log.Close());
        }

        [Fact]
        public void belmeVan_Log()
        {
            CheckLog("belmeVan", () => new belmeVan.Log(path, "belmeVan"),
                (log, function, message) => belmeVan.Log.LogWrite(log, belmeVan.LogType.Warning, function, message),
                (log, function, message) => belmeVan.Log.LogWrite(log, belmeVan.LogType.Error, function, message),
                log => log.Close());
        }
    }
}
