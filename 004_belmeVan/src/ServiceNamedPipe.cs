/*
 * Talks to a local named pipe as a client, opening a fresh connection for every call and closing
 * it after one transfer. Write marshals a NAMEDPIPE_INFODATA struct to bytes and sends it. Read
 * receives a struct-sized block and unmarshals it as BATTERY_STATUS_INFO. Connect only checks that
 * the pipe can be reached. Each connect waits up to timeout milliseconds, and errors during
 * transfer or marshalling are rethrown as plain Exception carrying only the original message.
 */
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace belmeVan
{
    internal class ServiceNamedPipe
    {
        private BATTERY_STATUS_INFO batteryStatus;
        public String PipePath { get; set; }

        public Int32 timeout { get; set; }
        
        private Int32 StructSize;

        public ServiceNamedPipe(String path)
        {
            this.PipePath = path;
            // Marshal.SizeOf on the default-valued struct gives its unmanaged size, which fixes
            // the length Read expects.
            StructSize = Marshal.SizeOf(batteryStatus);
            // In milliseconds; NamedPipeClientStream.Connect throws a TimeoutException once it
            // passes.
            timeout = 60000;
        }

        /// <summary>
        /// Opens and closes at once, so it throws only if the server cannot be reached within
        /// timeout.
        /// </summary>
        public void Connect()
        {
            NamedPipeClientStream pipeClient =
                new NamedPipeClientStream(".",
                    PipePath, PipeDirection.Out);

            pipeClient.Connect(timeout);
            pipeClient.Close();
        }

        public void Write(NAMEDPIPE_INFODATA data)
        {
            NamedPipeClientStream pipeClient =
                    new NamedPipeClientStream(".",
                        PipePath, PipeDirection.Out);

            // A connect failure propagates with its original type, since it happens before the
            // try.
            pipeClient.Connect(timeout);
            
            byte[] InfoDataBuffer = StructToBytes(data);

            try
            {         
                pipeClient.Write(InfoDataBuffer, 0, InfoDataBuffer.Length);
            }
            catch (Exception ex)
            {
                // Rethrowing this way keeps only the message, not the original type or stack
                // trace.
                throw new Exception(ex.Message);
            }
            finally
            {
                pipeClient.Close();
            }
        }

        /// <summary>
        /// Reads one struct-sized buffer from an inbound connection, however many chunks it comes in,
        /// unmarshals it and also keeps it in batteryStatus.
        /// </summary>
        public BATTERY_STATUS_INFO Read()
        {
            byte[] buffer = new byte[StructSize];

            NamedPipeClientStream pipeClient =
                    new NamedPipeClientStream(".",
                        PipePath, PipeDirection.In);
            pipeClient.Connect(timeout);

            try
            {
                int length = 0, read;
                // Pipe reads may return fewer bytes than asked, so reading continues at offset
                // length until the buffer is full or Read returns 0 when the writer closes. Bytes
                // not received stay zero and are still unmarshalled. For example, a 16-byte struct
                // arriving as 10 and 6 bytes takes two passes.
                while (length < buffer.Length && (read = pipeClient.Read(buffer, length, buffer.Length - length)) > 0)
                {
                    length += read;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                pipeClient.Close();
            }

            batteryStatus = BytesToStruct<BATTERY_STATUS_INFO>(buffer);

            return batteryStatus;
        }

        //Stucture to byte[]
        private static byte[] StructToBytes(object structObj)
        {
            // Copies through unmanaged memory: StructureToPtr with fDeleteOld false, since the
            // block is new, then Marshal.Copy into a managed array. The block is freed even on
            // failure.
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            catch (Exception ex)
            {
                throw new Exception("Error in StructToBytes ! " + ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        //byte[] to stucture
        private static T BytesToStruct<T>(byte[] bytes)
        {
            // Null or empty input yields default(T) without touching unmanaged memory.
            if (bytes == null)
                return default(T);

            int size = bytes.Length;
            if (size <= 0)
                return default(T);

            IntPtr buffer = Marshal.AllocHGlobal(size);

            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                // PtrToStructure builds a T from the copied bytes using T's marshalled layout.
                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            catch (Exception ex)
            {
                throw new Exception("Error in BytesToStruct ! " + ex.Message);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
