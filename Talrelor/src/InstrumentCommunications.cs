/*
 * Sends binary commands to an instrument over HTTP and, for some commands, reads back a reply.
 * Each public method builds one CPU2000Command, whose CommandBytes frame the command number, total
 * length, data and a checksum, and passes it to SendCommand. SendCommand holds a system-wide mutex
 * named after the instrument address, PUTs the frame to /Upload through SendPut, and pauses. When
 * a reply is expected it then GETs /Respond and strips the frame header and checksum before
 * returning the payload. Failures become false or null return values rather than exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;

namespace Talrelor
{
    public class InstrumentCommunications
	{
        /// <summary>
        /// Describes what SendCommand needs: the framed bytes, the command number, whether to fetch
        /// a reply, and whether a failed reply still counts as success.
        /// </summary>
        public interface IInstrumentCommand
        {
			byte[] CommandBytes { get;}
			byte[] DataBytes { get; set;}
			int Command { get; set; }
			bool ExpectResponse { get; set; }
			bool IgnoreResponse { get; set; }
            long Length { get; }
		}

		/// <summary>
		/// Frame layout: UInt16 command, UInt16 total length, data, UInt16 checksum, all in machine
		/// byte order.
		/// </summary>
		public class CPU2000Command: IInstrumentCommand
		{
            private byte[] _DataBytes = new byte[0];
			private int _Command = 0;
			private bool _ExpectResponse = true;
			private bool _IgnoreResponse = false;
            /// <summary>
            /// The 2-byte command, 2-byte length and 2-byte checksum that surround the data.
            /// </summary>
            private const long ADDITIONAL_SIZE = 6L;
			public byte[] CommandBytes
			{
				// The frame is rebuilt on every read, so changes to DataBytes or Command show up
				// at once. For example, on a little-endian machine, command 0x0102 with no data
				// gives 02 01 06 00, and the checksum 2 + 1 + 6 + 0 = 9 is appended as 09 00.
				get 
				{
					int index = 0;
					byte[] cpu2000cmdbytes = new byte[Length];
					BitConverter.GetBytes((UInt16)_Command).CopyTo(cpu2000cmdbytes, index);
					index += 2;
					// The cast keeps only the low 16 bits of the length.
					BitConverter.GetBytes((UInt16)Length).CopyTo(cpu2000cmdbytes, index);
					index += 2;

					if (_DataBytes.Length > 0 )
					{
						_DataBytes.CopyTo(cpu2000cmdbytes, index);
						index += _DataBytes.Length;
					}

					//finally calculate checksum
					ushort checksum = 0;
					// Sums every byte except the last two, which are still zero at this point; the
					// ushort sum wraps modulo 65536.
					for (int i = 0; i < cpu2000cmdbytes.Length - 2; ++i)
					{
						checksum += Convert.ToUInt16(cpu2000cmdbytes[i]);
					}
					// index now points at the last two bytes, because Length reserves exactly two
					// bytes after the data.
					BitConverter.GetBytes(checksum).CopyTo(cpu2000cmdbytes, index);

					return cpu2000cmdbytes;
				}
			}

			public byte[] DataBytes
			{
				get { return _DataBytes; }
				set { _DataBytes = value; }
			}

			public int Command
			{
				get { return _Command; }
				set { _Command = value;}
			}

			public bool ExpectResponse
			{
				get { return _ExpectResponse; }
				set { _ExpectResponse = value; }
			}


			public bool IgnoreResponse
			{
				get { return _IgnoreResponse; }
				set { _IgnoreResponse = value; }
			}

			public long Length
			{
				get { return _DataBytes.Length + ADDITIONAL_SIZE; }
			}
		}

        /// <summary>
        /// Sends the timeout as 4 data bytes. Because IgnoreResponse is set, a failed reply read
        /// still returns true once the PUT has gone through.
        /// </summary>
        public bool VisualIdentify(string ipaddress, int timeout)
        {
             try
            {
                CPU2000Command command = new CPU2000Command();
                command.Command = LOADCMDS.VISUAL_IDENTIFY_ON;
                command.ExpectResponse = true;
                command.IgnoreResponse = true;
                command.DataBytes = BitConverter.GetBytes(timeout);

                byte[] outbytes;
                if (!SendCommand(ipaddress, command, out outbytes))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// SendCommand's result is not checked here: a failed exchange leaves outBytes null, Load
        /// then throws, and the catch returns null. The reply payload is at most 284 - 6 = 278
        /// bytes, so Load either takes the compact layout or throws.
        /// </summary>
        public FlashHeader GetFlashHeader(string ipaddress)
        {
            try
            {
                CPU2000Command command = new CPU2000Command();
                command.Command = LOADCMDS.GET_INFO;
                command.ExpectResponse = true;
                command.IgnoreResponse = false;
                byte[] outbytes;
                SendCommand(ipaddress, command, out outbytes);
                FlashHeader header = new FlashHeader();
                header.Load(outbytes);
                return header;
            }
            catch
            {
                return null;
            }
        }

        public bool StartBootloader(string ipaddress)
        {
            try
            {
                CPU2000Command command = new CPU2000Command();
                command.Command = LOADCMDS.START_BOOTLOADER;
                // No reply is fetched, so success means only that the PUT was accepted.
                command.ExpectResponse = false;
                command.IgnoreResponse = false;
                byte[] outbytes;
                if (!SendCommand(ipaddress, command, out outbytes))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool EraseBootHeader(string ipaddress, FlashHeader header)
        {
            try
            {
                CPU2000Command command = new CPU2000Command();
                command.Command = LOADCMDS.BOOTLOADER.BOOT_HEADER;
                command.ExpectResponse = true;
                command.IgnoreResponse = false;
                // The header is sent in the compact layout, with length-prefixed, NUL-terminated
                // strings.
                command.DataBytes = header.GetBytes(false);
                byte[] outbytes;
                if (!SendCommand(ipaddress, command, out outbytes))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one chunk of boot data exactly as given and fetches no reply.
        /// </summary>
        public bool SendBootRecord(string ipaddress, Byte[] data)
        {
            try
            {
                CPU2000Command command = new CPU2000Command();
                command.Command = LOADCMDS.BOOTLOADER.BOOT_RECORD;
                command.ExpectResponse = false;
                command.IgnoreResponse = false;
                command.DataBytes = data;
                byte[] outbytes;
                if (!SendCommand(ipaddress, command, out outbytes))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a command with no data and fetches no reply.
        /// </summary>
        public bool SendBootFinish(string ipaddress)
        {
            try
            {
                CPU2000Command command = new CPU2000Command();
                command.Command = LOADCMDS.BOOTLOADER.BOOT_FINISH;
                command.ExpectResponse = false;
                command.IgnoreResponse = false;
                byte[] outbytes;
                if (!SendCommand(ipaddress, command, out outbytes))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private Boolean SendCommand(string ipaddress, IInstrumentCommand command, out byte[] outBytes)
        {
            // The Global\ prefix makes the mutex visible across all sessions on the machine, so
            // every process that uses this name for the same address takes turns with that
            // instrument.
            Mutex nicmutex = new Mutex(false, String.Format("Global\\WATERSETHERNETMUTEX({0})", ipaddress));
            
            // Waits at most 10 seconds; on timeout nothing is sent and the method returns false.
            if (nicmutex.WaitOne(10000, false))
            {
                try
                {
                    // These ServicePointManager settings are process-wide, so they also apply to
                    // HTTP connections made elsewhere in the process.
                    ServicePointManager.Expect100Continue = false;
                    ServicePointManager.UseNagleAlgorithm = true;
                    ServicePointManager.DefaultConnectionLimit = 5;

                    if (!SendPut(ipaddress, command))
                    {
                        outBytes = null;
                        return false;
                    }

                    // Waits one second after every command except BOOT_RECORD, which SendBootRecord
                    // uses, so a stream of boot records is not slowed by a second each.
                    if (command.Command != LOADCMDS.BOOTLOADER.BOOT_RECORD)
                        Thread.Sleep(1000);

                    if (command.ExpectResponse)
                    {
                        // The reply fetch gets 2 seconds, less than the 5 seconds given to the
                        // PUT.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format("http://{0}/Respond", ipaddress));
                        request.Method = "GET";
                        request.Referer = String.Format("http://{0}/", ipaddress);
                        request.UserAgent = "DoCommand_Sample";
                        request.KeepAlive = true;
                        request.Accept = "*/*";
                        request.Timeout = 2000;

                        // Adds the instrument address to the default proxy's bypass list so the
                        // request goes straight to the instrument.
                        System.Net.WebProxy proxy = System.Net.WebProxy.GetDefaultProxy();
                        ArrayList bal = proxy.BypassArrayList;
                        bal.Add(String.Format("http://{0}",ipaddress));
                        string[] ba = new string[bal.Count];
                        for (int i = 0; i < bal.Count; ++i)
                            ba[i] = (String)bal[i];
                        proxy.BypassList = ba;
                        request.Proxy = proxy;

                        using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                        {
                            Stream stream = response.GetResponseStream();
                            // A reply longer than 284 bytes is cut to its first 284 bytes.
                            byte[] buffer = new byte[FlashHeader.FLASHHEADER_MAX_SIZE];
                            // The body may arrive in several pieces, so reading goes on until it ends.
                            int bytesread = 0, read;
                            while (bytesread < buffer.Length && (read = stream.Read(buffer, bytesread, buffer.Length - bytesread)) > 0)
                                bytesread += read;
                            // Drops the 4-byte command and length header and the 2-byte checksum.
                            // A read of fewer than 6 bytes gives a negative size, which throws into
                            // the catch below.
                            outBytes = new byte[bytesread - 6];
                            // For example, a 10-byte read gives a 4-byte payload copied from
                            // offsets 4 to 7, which leaves out the last two checksum bytes.
                            for (int i = 0; i < outBytes.Length; ++i)
                            {
                                outBytes[i] = buffer[i + 4];
                            }

                            return true; // successfull communications.
                        }
                    }

                    // No reply was requested, so a successful PUT alone counts as success.
                    outBytes = null;
                    return true;

                }
                catch (Exception)
                {
                    // Past a successful PUT, only the response can fail: a command that ignores
                    // its response still counts as sent.
                    outBytes = null;
                    return command.IgnoreResponse;
                }
                finally
                {
                    // This runs only after WaitOne has succeeded, so the release always matches an
                    // acquisition on this thread.
                    nicmutex.ReleaseMutex();
                    nicmutex.Close();
                }
            }

            // Timeout path: the mutex was never acquired, so it is closed without being released.
            nicmutex.Close();
            outBytes = null;
            return false;
        }

        /// <summary>
        /// Returns true once the instrument answers the PUT, and false on any exception, including
        /// timeouts and the WebException thrown for HTTP error statuses.
        /// </summary>
        private Boolean SendPut(string ipaddress, IInstrumentCommand command)
        {
            try
            {
                Uri uri = new Uri(String.Format("http://{0}/Upload",ipaddress));

                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)WebRequest.Create(uri);
                request.UnsafeAuthenticatedConnectionSharing = true;
                request.Method = "PUT";
                request.Referer = String.Format("http://{0}/",ipaddress);
                request.ContentType = "application/x-DoCommand";
                request.UserAgent = "DoCommand_Sample";
                request.KeepAlive = false;
                request.Accept = "*/*";
                // The command number, in decimal, serves as the upload filename.
                request.Headers.Add("Content-Disposition", String.Format("attachment; filename=\"{0}\"", command.Command));
                // Must equal the length of CommandBytes, because with write buffering off the
                // request body must be exactly ContentLength bytes.
                request.ContentLength = command.Length;

                request.Timeout = 5000;
                request.AllowWriteStreamBuffering = false;
                request.Headers.Set("cache-control", "no-cache");
                request.Headers.Set("pragma", "no-cache");
                System.Net.WebProxy proxy = System.Net.WebProxy.GetDefaultProxy();
                ArrayList bal = proxy.BypassArrayList;
                bal.Add(String.Format("http://{0}", ipaddress));
                string[] ba = new string[bal.Count];
                for (int i = 0; i < bal.Count; ++i)
                    ba[i] = (String)bal[i];
                proxy.BypassList = ba;
                request.Proxy = proxy;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(command.CommandBytes, 0, command.CommandBytes.Length);
                }

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    // The reply body is read and discarded only to finish the exchange; its
                    // contents are not used.
                    if (response.ContentLength > 0)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            int read = 0;
                            byte[] bytes = new byte[512];
                            while ((read = stream.Read(bytes, 0, bytes.Length)) > 0)
                            {
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
	}
}
