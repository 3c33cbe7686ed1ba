/*
 * Runs a firmware load to one networked instrument through the FirmwareLoader class, caching
 * header facts about the instrument and the image file, a loading state and a progress percentage.
 * Setting FilePath parses the file's header, and reading Online parses the header of the
 * instrument at IPAddress. PrepareLoad compares the two, so both must have succeeded first. Start
 * takes a machine-wide named mutex, begins the load, starts MonitorStatus on its own thread to
 * poll status into State and PercentComplete, and blocks until the state leaves Running and
 * CyclePower. State and percent raise their events only when the value actually changes.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Xml;
using System.Runtime.CompilerServices;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Reflection;

namespace Talrelor.DALLENOR
{	
	public class ElleRel: ILoaderBase
	{	
		/// <summary>
		/// Compared against the byte counts that Send and Receive return in Ping.
		/// </summary>
		private const int SOCKET_ERROR = -1;

		/// <summary>
		/// Set only by a successful Online read and read by PrepareLoad for its ProductID, so it
		/// stays null until Online has returned true once.
		/// </summary>
		System.Xml.XmlDocument InstrumentInfo;
		/// <summary>
		/// Set by the FilePath setter and read by PrepareLoad, so it stays null until a path has
		/// been assigned and its header parsed.
		/// </summary>
		System.Xml.XmlDocument FileInfo;

		/// <summary>
		/// Created by Start and aborted by Stop; it stays null before the first Start.
		/// </summary>
		System.Threading.Thread monitorThread;
		System.Threading.ThreadStart entrypoint;

		// Constructor
		public ElleRel()
		{
		    // Any failure while extracting is swallowed, such as a missing resource (a null
		    // stream) or a failed write, so construction never fails here.
		    try
		    {
		        string pathToDll = System.IO.Path.GetDirectoryName(this.GetType().Assembly.Location);
		        pathToDll = System.IO.Path.Combine(pathToDll, "FirmwareLoader.dll");
		                           
		        if (!System.IO.File.Exists(pathToDll))
		        {
		            System.Reflection.Assembly myAsm = this.GetType().Assembly;
		            byte[] firmwareLoaderBuffer = null;
            
		            using (System.IO.Stream firmwareLoader = myAsm.GetManifestResourceStream("Talrelor.DALLENOR.FirmwareLoader.dll"))
		            {
		                firmwareLoaderBuffer = new byte[firmwareLoader.Length];
		                firmwareLoader.Read(firmwareLoaderBuffer, 0, firmwareLoaderBuffer.Length);
		            }
                
		            // The embedded copy is written beside this assembly only when it is longer
		            // than 100 bytes.
		            if (firmwareLoaderBuffer != null && firmwareLoaderBuffer.Length > 100)
		                System.IO.File.WriteAllBytes(pathToDll, firmwareLoaderBuffer);
		        }
		    }
		    catch
		    {}
			
		}

		// Properties
		private LoaderErrorType _ErrorType = LoaderErrorType.NoError;
		public LoaderErrorType ErrorType{
			get{
				return _ErrorType;
			}
		}
		
		private string _FileChecksum = "";
		public string FileChecksum{
			get{
				// An empty cache re-runs the FilePath setter with the current path, which refills
				// both _FileChecksum and _FileVersion from one header read.
				if (_FileChecksum == "")
					FilePath = _FilePath;
				return _FileChecksum;
			}
		}
		
		private string _FilePath="";
		public string FilePath{
			get{
				return _FilePath;
			}
			// Each assignment reads the header immediately. _FilePath is stored before parsing, so
			// it keeps the new value even if parsing throws. If IMGcheckField or Version is
			// missing, indexing the empty node list gives null and the exception reaches the
			// caller.
			set{
				_FilePath = value;
				
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				string xml = FirmwareLoader.GetHeaderXML(_FilePath);
				doc.LoadXml(xml);
				_FileChecksum =  doc.GetElementsByTagName("IMGcheckField")[0].InnerText;				   
				_FileVersion = doc.GetElementsByTagName("Version")[0].InnerText;

                FileInfo = doc;
			}
		}
		
		private string _FileVersion = "";
		public string FileVersion{
			get{
				if (_FileVersion == "")
					FilePath = _FilePath;
				return _FileVersion;
			}
		}
		
		private string _IPAddress = "";
		public string IPAddress{
			get{
				return _IPAddress;
			}
			set{
				_IPAddress = value;
			}
		}
		
		private string _InstrumentChecksum = "";
		public string InstrumentChecksum{
			get{
				// Reading Online refreshes all instrument caches as a side effect. If it fails,
				// the field stays empty and the next read tries again.
				if (_InstrumentChecksum == "")
				{
					bool ret = Online;
				}
				return _InstrumentChecksum;
			}
		}
		
		public string InstrumentType{
			get{
				return "";
			}
		}

		private string _InstrumentVersion = "";
		public string InstrumentVersion{
			get{
				if (_InstrumentVersion == "")
				{
					bool ret = Online;
				}
				return _InstrumentVersion;
			}
		}
		
		public string LogData{
			get{
				return "";
			}
		}
		
		/// <summary>
		/// This returns true only when CPUID and ProductID parse as int and IMGcheckField holds
		/// only letters or digits, and only then are the caches and InstrumentInfo updated. For
		/// example, CPUID "12", ProductID "7" and IMGcheckField "A1B2" give true, while ProductID
		/// "7x" gives false and leaves the caches untouched. Bad XML, a missing element or any
		/// other exception also gives false.
		/// </summary>
		public bool Online{
			get{			
				
				try{
                    int number;

					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					string xml = FirmwareLoader.GetHeaderXML(_IPAddress);			 
					doc.LoadXml(xml);

                    string CPUID = doc.GetElementsByTagName("CPUID")[0].InnerText;
                    string productID = doc.GetElementsByTagName("ProductID")[0].InnerText;
                    string ICF = doc.GetElementsByTagName("IMGcheckField")[0].InnerText;

                    if (!(int.TryParse(CPUID, out number) && int.TryParse(productID, out number) && isHex(ICF)))
                        return false;

				    _InstrumentChecksum =  doc.GetElementsByTagName("IMGcheckField")[0].InnerText;				   
				    _InstrumentVersion = doc.GetElementsByTagName("Version")[0].InnerText;
				    _SerialNumber = doc.GetElementsByTagName("SerialNumber")[0].InnerText;

				    InstrumentInfo = doc;

					return true;	
				}
				catch (Exception){
					return false;
				}
			}
		}
        
        private EventHandler percentChangedHandler;
		public event EventHandler PercentChanged{
			// Synchronized accessors lock on this instance, so concurrent subscribe and
			// unsubscribe calls cannot lose a delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				percentChangedHandler = (EventHandler)Delegate.Combine(percentChangedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				percentChangedHandler = (EventHandler)Delegate.Remove(percentChangedHandler, value);
			}
		}

		int _tPercentComplete = 0;	
		public int PercentComplete{
			get
			{
				return (int)_PercentComplete;
			}
		}
		/// <summary>
		/// The setter floors its value and raises PercentChanged only when the whole number
		/// changes. For example, 42.3 then 42.9 both floor to 42 and raise at most one event, and
		/// 43.0 raises the next one.
		/// </summary>
		float _PercentComplete{
			get{
				return _tPercentComplete;
			}

			set{
				if ((int)System.Math.Floor(value) != _tPercentComplete){
					_tPercentComplete = (int)System.Math.Floor(value);
					if (percentChangedHandler != null){
						percentChangedHandler(this, new System.EventArgs());
					}
				}
			}
        }

        /// <summary>
        /// This needs a prior successful Online and an assigned FilePath; otherwise InstrumentInfo
        /// or FileInfo is null and this throws. ProductID strings must match exactly, and a
        /// mismatch marks the load Failed with FileError.
        /// </summary>
        public bool PrepareLoad()
        {
            string iProd = InstrumentInfo.GetElementsByTagName("ProductID")[0].InnerText;
            string fProd = FileInfo.GetElementsByTagName("ProductID")[0].InnerText;

            if (fProd == iProd)
            {
                _State = LoadingState.Ready;
                return true;
            }
            else
            {
                _State = LoadingState.Failed;
                _ErrorType = LoaderErrorType.FileError;
                return false;
            }
        }

		private string _SerialNumber="";
		public string SerialNumber
		{
			get{
				if (_SerialNumber == "")
				{
					bool ret = Online;
				}
				return _SerialNumber;
			}
			set{
				FirmwareLoader.SetSerialNumber(_IPAddress, value);
				// The next read asks the instrument again.
				_SerialNumber = "";
			}
		}

		public void Start()
		{	
			// The Global prefix makes the mutex visible across sessions, and the IP in its name
			// lets only one load per address run on this machine. If it cannot be taken within 10
			// s, the state becomes Failed, ErrorType is left unchanged and nothing is loaded.
			Mutex mutex = new Mutex(false, string.Format("Global\\WATERSETHERNETMUTEX({0})", IPAddress));
			if (mutex.WaitOne(10000, false))
			{
				try
				{
					// If LoadFirmware throws, the state is never set to Running, no monitor
					// starts, and the finally block still releases the mutex.
					FirmwareLoader.LoadFirmware(FilePath, IPAddress);
					_State = LoadingState.Running;
					entrypoint = new System.Threading.ThreadStart(MonitorStatus);
					monitorThread = new System.Threading.Thread(entrypoint);
					monitorThread.Start();

					// Blocks the caller until the monitor thread or Stop moves the state off
					// Running and CyclePower, during which the load goes on. It checks every 5 s.
					while (_State == LoadingState.Running || _State == LoadingState.CyclePower)
						System.Threading.Thread.Sleep(5*1000);
				}
				finally
				{
					// The release happens on the thread that acquired the mutex, which is why
					// Start waits here rather than returning.
					mutex.ReleaseMutex();
					mutex.Close();
				}
			}
			else
			{
				mutex.Close();
				_State = LoadingState.Failed;
			}
		}
		
		private LoadingState _tState = LoadingState.Idle;
		private LoadingState _State
		{
			get{
				return _tState;
			}

			// StateChanged fires only on a real change and runs on whichever thread sets the
			// state, which includes the monitor thread.
			set{
				if (value != _tState){
					_tState = value;
					if (stateChangedHandler != null){
						stateChangedHandler(this, new System.EventArgs());
					}
				}
			}
		}

		public LoadingState State{
			get{
				return _State;
			}
		}
		
		EventHandler stateChangedHandler;
		public event EventHandler StateChanged{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{
				stateChangedHandler = (System.EventHandler)System.Delegate.Combine(stateChangedHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{
				stateChangedHandler = (System.EventHandler)System.Delegate.Remove(stateChangedHandler, value);
			}
		}
		
		public void Stop()
		{
			// Before Start has made the monitor thread there is none to abort.
			if (monitorThread != null)
				monitorThread.Abort();
			// The state leaves Running here, which ends Start's wait loop within one 5 s check.
			_State = LoadingState.Failed;
			_ErrorType = LoaderErrorType.Abort;
		}
		
		int VISUAL_IDENTIFY_TIME = 10;
		public void VisualIdentify()
		{
			FirmwareLoader.VisualIdentify(IPAddress, VISUAL_IDENTIFY_TIME);
		}
		
		int MONITORING_THREAD_SLEEP = 2;
		/// <summary>
		/// Every 2 s this fetches the status of all loads and acts on the entry whose IPAddress
		/// matches. Error gives Failed with Abort and ends the loop. Completed ends the loop with
		/// Succeed once the header no longer names a boot loader. CyclePower only sets that state
		/// and keeps polling. Any other status updates the progress.
		/// </summary>
		private void MonitorStatus()
		{
			bool bLoad = true;

			while (bLoad)
			{
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(FirmwareLoader.GetStatusXML());

				foreach (XmlNode node in xml.DocumentElement.ChildNodes)
				{
					if (node["IPAddress"].InnerText == IPAddress)
					{
                        if (node["Error"].InnerText.Equals("1"))
                        {
                            _State = LoadingState.Failed;
                            _ErrorType = LoaderErrorType.Abort;
                            bLoad = false;
                        }
                        else if (node["Completed"].InnerText.Equals("1"))
                        {
                            // Header read failures are swallowed, so the loop keeps running and
                            // the next poll tries again.
                            try
                            {
                                string xmlstring = FirmwareLoader.GetHeaderXML(IPAddress);

                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(xmlstring);

                                string productName = doc.GetElementsByTagName("ProductName")[0].InnerText;
                                // && binds tighter than ||, so this reads as (Boot and Loader) or
                                // CPU2000 or CPU3000. In that case the load is not treated as
                                // done: it waits 1 s and continue moves on to the next status
                                // node, not to a new poll.
                                if (productName.Contains("Boot") && productName.Contains("Loader") || productName.Contains("CPU2000") || productName.Contains("CPU3000"))
                                {
                                    Thread.Sleep(1000);
                                    continue;
                                }

                                _State = LoadingState.Succeed;
                                bLoad = false;
                            }
                            catch {}
                        }
                        else if (node["CyclePower"].InnerText.Equals("1"))
                        {
                            _State = LoadingState.CyclePower;
                        }                       
                        else
                        {
                            long bytesSent = Int64.Parse(node["BytesSent"].InnerText);
                            long bytesTotal = Int64.Parse(node["TotalBytes"].InnerText);

                            float realProgress;

                            // For example, 512 of 2048 bytes gives 0.25 and then 25 percent. A
                            // total of 0 gives 0 and avoids division by zero.
                            if (bytesTotal != 0)
                                realProgress = (float)(bytesSent) / (float)bytesTotal;
                            else
                                realProgress = 0;
                            _PercentComplete = 100 * realProgress;
                        }
					}
				}
				
				System.Threading.Thread.Sleep(MONITORING_THREAD_SLEEP*1000);
			}	
		}

		/// <summary>
		/// Any Unicode letter passes, not only A to F, and an empty string returns true.
		/// </summary>
		private bool isHex(string hexstring)
		{
			// this checks that a string holds only letters and digits

			bool hex = true;
			for (int i = 0; i < hexstring.Length; i++) {
				if (!System.Char.IsLetterOrDigit(hexstring[i])) hex = false;
			}
			return hex;
		}

		int PING_TIMEOUT = 100;
		/// <summary>
		/// This sends over a raw ICMP socket, so the reply arrives with a 20-byte IPv4 header in
		/// front of it. The receive buffer therefore has 20 extra bytes, and recbuffer[20] is the
		/// ICMP type, with 0 meaning an echo reply. The same timeout in ms bounds the socket calls
		/// and the measured round trip, and any exception returns false.
		/// </summary>
		private bool Ping(string ipaddress, int timeout)
		{	
			try
			{
				System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket (System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Raw, System.Net.Sockets.ProtocolType.Icmp);

				socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendTimeout, timeout);
				socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, timeout);

				System.Net.IPEndPoint ipep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(ipaddress), 0);

				socket.Connect(ipep);

				IcmpPacket packet = new IcmpPacket(32);

				byte[] data = packet.ToByteArray();

				int start = System.Environment.TickCount;

				int nBytesSent = socket.Send(data, data.Length, System.Net.Sockets.SocketFlags.None);

				if(nBytesSent == SOCKET_ERROR)
					return false;
				
				byte[] recbuffer = null;
				recbuffer = new byte[data.Length + 20];

				int nBytes = socket.Receive(recbuffer, recbuffer.Length, System.Net.Sockets.SocketFlags.None);

				int stop = System.Environment.TickCount;

				if(nBytes == SOCKET_ERROR)
					return false;
				else if((stop - start) > timeout)
					return false;
				else if(recbuffer[20] != 0) // check ICMP error condition
					return false;
				else if (nBytes > 0)
					return true;					
			}
			catch
			{
				return false;
			}
			return false;
		}
	}
}
