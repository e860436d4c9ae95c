using System;
using System.Globalization;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belmeVan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// belmeVan's notebook page and the ePowerSvc service: the requests on the command pipe and
    /// the parser result read from the data pipe.
    /// </summary>
    public class belmeVanTests
    {
        // What the service reads on its end of the command pipe.
        private static byte[] Receive(NAMEDPIPE_INFODATA data)
        {
            string pipeName = "ePowerSvcCommand-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In))
            {
                Task connected = server.WaitForConnectionAsync();
                Task sent = Task.Run(() => new ServiceNamedPipe(pipeName).Write(data));
                Assert.True(connected.Wait(30000));
                byte[] buffer = new byte[16];
                int length = 0, read;
                while ((read = server.Read(buffer, length, buffer.Length - length)) > 0)
                {
                    length += read;
                }
                sent.Wait();
                return buffer.AsSpan(0, length).ToArray();
            }
        }

        [Fact]
        public async Task ServiceNamedPipe_SendsStartAndCloseRequests_AndClosesEachConnection()
        {
            // Connect closes its connection: the service reads the end of the stream.
            string pipeName = "ePowerSvcCommand-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In))
            {
                Task connected = server.WaitForConnectionAsync();
                await Task.Run(() => new ServiceNamedPipe(pipeName).Connect());
                await connected;
                Task<int> read = server.ReadAsync(new byte[1], 0, 1);
                Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
                Assert.Equal(0, await read);
            }

            var start = new NAMEDPIPE_INFODATA { Command = Convert.ToInt32(SERVICECOMMAND.EPWERPARSER_START) };
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }, Receive(start));

            var close = new NAMEDPIPE_INFODATA { Command = Convert.ToInt32(SERVICECOMMAND.PROCESS_CLOSE), Value = 0x00030F2A };
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0x2A, 0x0F, 0x03, 0 }, Receive(close));
        }

        [Fact]
        public void ParserData_GivesMarkersItemsAndProcessInfo()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // As MainWindow.bkg_XML2Data_DoWork decodes the bytes from the data pipe.
                byte[] payload = Encoding.Unicode.GetBytes("ProcessID\r\n4312,7.5\r\n\r\n88,0.25\nUSBID\r\nUSBSTOR\\DISK&VEN_SANDISK\\4C53\r\n");
                var data = new StringStruct();
                data.StreamData = Encoding.Unicode.GetString(payload);

                Assert.Equal(new[] { "ProcessID", "4312,7.5", "88,0.25", "USBID", "USBSTOR\\DISK&VEN_SANDISK\\4C53" }, data.StructData);

                var process = new ProcessInfo(data.StructData[1]);
                Assert.Equal(4312, process.ID);
                Assert.Equal(7.5, process.CPUUsage);
                Assert.Equal(0.25, new ProcessInfo(data.StructData[2]).CPUUsage);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
