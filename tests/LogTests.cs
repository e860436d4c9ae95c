using System;
using System.IO;
using Xunit;

namespace Tests
{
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

        [Fact]
        public void ePowerButtonNB_Log_WritesFlushedLinesAppendsAndIgnoresNull()
        {
            var log = new ePowerButton_NB.Log(path, "ePowerButtonNB");
            ePowerButton_NB.Log.LogWrite(log, ePowerButton_NB.LogType.Warning, "Start", "low battery");
            AssertLine(Assert.Single(ReadLines()), "ePowerButtonNB", "Start", "[WARNING] low battery");
            log.Close();

            var second = new ePowerButton_NB.Log(path, "ePowerButtonNB");
            ePowerButton_NB.Log.LogWrite(second, ePowerButton_NB.LogType.Error, "Stop", "failed");
            ePowerButton_NB.Log.LogWrite(null, ePowerButton_NB.LogType.Info, "Stop", "not written");
            second.Close();

            string[] lines = ReadLines();
            Assert.Equal(2, lines.Length);
            AssertLine(lines[1], "ePowerButtonNB", "Stop", "[ERROR] failed");
        }

        [Fact]
        public void ePowerButton_Log_WritesFlushedLinesAppendsAndIgnoresNull()
        {
            var log = new ePowerButton.Log(path, "ePowerButton");
            ePowerButton.Log.LogWrite(log, ePowerButton.LogType.Info, "MainWindow", "Initialize: OK");
            AssertLine(Assert.Single(ReadLines()), "ePowerButton", "MainWindow", "[INFO] Initialize: OK");
            log.Close();

            var second = new ePowerButton.Log(path, "ePowerButton");
            ePowerButton.Log.LogWrite(second, ePowerButton.LogType.Warning, "Window_Closed", "shutdown");
            ePowerButton.Log.LogWrite(null, ePowerButton.LogType.Info, "Window_Closed", "not written");
            second.Close();

            string[] lines = ReadLines();
            Assert.Equal(2, lines.Length);
            AssertLine(lines[1], "ePowerButton", "Window_Closed", "[WARNING] shutdown");
        }
    }
}
