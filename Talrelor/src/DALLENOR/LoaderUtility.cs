namespace Talrelor.DALLENOR
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.ServiceProcess;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Xml;
  using WDHCPServerSvcLib;

  /// <summary>
  /// Loader utility class which encompasses all of the UI input subclasses and methods for Detecting/Updating instrument firmware and loading NRNV settings
  /// </summary>
  public class LoaderUtility
  {
    /// <summary>
    /// Internal _ServiceMode variable
    /// </summary>
    private static bool _ServiceMode = false;
    /// <summary>
    /// Internal _OverrideValidation variable
    /// </summary>
    private static bool _OverrideValidation = false;
    private static bool _CopySFTtoDefaultDirectory = true;
    private static bool _DisableSFTConfigOverrides = false;
    /// <summary>
    /// Internal _DiscoveryXml variable;
    /// </summary>
    private static string _DiscoveryXml = "";
    /// <summary>
    /// EtherScan interaction class object
    /// </summary>
    private static EthernetScanClass esc = null;
    /// <summary>
    /// Mapping from instrument type names to FirmwareLoader file names
    /// </summary>
    private Dictionary<string, string> firmwareFileNameLookup = new Dictionary<string, string>();
    /// <summary>
    /// Mapping from instrument type to specific ILoader implementations
    /// </summary>
    private Dictionary<string, string> iLoaderNameLookup = new Dictionary<string, string>();
    /// <summary>
    /// Mapping from library names to library System.Type Objects
    /// </summary>
    private Dictionary<string, Type> iLoaderLookup = new Dictionary<string, Type>();
    /// <summary>
    /// List of instrument types filtered out of the WDHCP discovery.
    /// </summary>
    private List<string> filteredTypes = new List<string>();
    /// <summary>
    /// Internal copy of absolute path to Instrument Loader/Updater configuration XML Document.
    /// </summary>
    private string _ConfigFileName = string.Empty;
    /// <summary>
    /// False only while a configuration file queued by ConfigFileName is being parsed.
    /// </summary>
    private bool configInitialized = true;
    /// <summary>
    /// Internal copy of absolute path to the APCS Directory.
    /// </summary>
    private string _InstallDirectory = @"C:\Empower\Instruments";
    /// <summary>
    /// Internal copy of absolute path to directory to scan for firmware files.
    /// </summary>
    private string _FirmwareSearchPath = string.Empty;
    /// <summary>
    /// Internal copy of firmware file paths.
    /// </summary>
    private string[] _FirmwareFilePaths = null;
    /// <summary>
    /// Mapping from filename to firmware file header.
    /// </summary>
    private Dictionary<string, FlashHeader> _FileFlashHeaders = new Dictionary<string, FlashHeader>(10);
    /// <summary>
    /// Mapping from IP Address to loading information.
    /// </summary>
    private Dictionary<string, InstrumentLoadingInfo> _LoadingInfos = new Dictionary<string, InstrumentLoadingInfo>();
    private object dvLock = new object();
    /// <summary>
    /// Empty constructor for Loader Utility class.
    /// </summary>
    public LoaderUtility()
    {
      try
      {
        // ElleRel is the default LoaderType of InstrumentLoadingInfo, so it is registered here
        // without needing any entry in the config file.
        if (!iLoaderLookup.ContainsKey("ElleRel"))
          iLoaderLookup.Add("ElleRel", GetType().Assembly.GetType("Talrelor.DALLENOR.ElleRel"));
      }
      catch { }
    }
    /// <summary>
    /// Gets or sets a value indicating whether to disable service mode.
    /// Determines whether the TalrelorService is stopped before loading commences.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [service mode]; otherwise, <c>false</c>.
    /// </value>
    public static bool ServiceMode
    {
      get
      {
        return _ServiceMode;
      }
      set
      {
        _ServiceMode = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to override file validation.
    /// Determines whether the File Version/Information is compared with the Instrument's Versipng before loading commences.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [override firmware validation]; otherwise, <c>false</c>.
    /// </value>
    public static bool OverrideValidation
    {
      get
      {
        return _OverrideValidation;
      }
      set
      {
        _OverrideValidation = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether User's choice for SFT firmware file is written to first found in configured directory.
    /// </summary>
    public static bool CopySFTtoDefaultDirectory
    {
      get
      {
        return _CopySFTtoDefaultDirectory;
      }

      set
      {
        _CopySFTtoDefaultDirectory = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether overriding the SFT selections in discovery configuration xml is disabled.
    /// </summary>
    public static bool DisableSFTConfigOverrides
    {
      get
      {
        return _DisableSFTConfigOverrides;
      }

      set
      {
        _DisableSFTConfigOverrides = value;
      }
    }

    /// <summary>
    /// Gets the latest Scanning results XML.
    /// </summary>
    public static string DiscoveryXml
    {
      get
      {
        return _DiscoveryXml;
      }
    }

    /// <summary>
    /// Starts the WDHCP discovery asynchronously - Results can be retrieved asynchronously with the DiscoveryFinished event.
    /// </summary>
    public static void WDHCPDiscover()
    {
      // Fire-and-forget. The result is picked up by polling _DiscoveryXml in talrelorDHCPDiscover,
      // not through an event.
      ThreadPool.QueueUserWorkItem(WDHCPworkerThread);
    }

    private static void WDHCPworkerThread(object o)
    {
      // High priority is set only for the blocking COM scan and then restored, because the pool
      // thread is reused by later work.
      Thread.CurrentThread.Priority = ThreadPriority.Highest;
      esc = new WDHCPServerSvcLib.EthernetScanClass();
      _DiscoveryXml = esc.GetFullInstrumentList();
      Thread.CurrentThread.Priority = ThreadPriority.Normal;
    }

    /// <summary>
    /// Gets the MAC Address from ARP using an IP Address
    /// </summary>
    /// <param name="ipaddress">The IP Address to search for.</param>
    /// <returns>
    /// MAC Address if found; returns string.Empty if not found.
    /// </returns>
    public static string GetMACAddress(string ipaddress)
    {
      try
      {
        System.Net.IPAddress parsedAddress;
        if (!System.Net.IPAddress.TryParse(ipaddress, out parsedAddress))
          return string.Empty;

        Process arp = new Process();
        arp.StartInfo.FileName = "arp.exe";
        arp.StartInfo.WorkingDirectory = Environment.SystemDirectory;
        arp.StartInfo.Arguments = "-a " + ipaddress;
        arp.StartInfo.UseShellExecute = false;
        arp.StartInfo.RedirectStandardOutput = true;
        arp.StartInfo.CreateNoWindow = true;
        arp.Start();

        StreamReader arpOutputReader = arp.StandardOutput;

        string macString = "";
        string compOut = arpOutputReader.ReadToEnd();
        if (compOut.Contains(ipaddress))
        {
          int indexIP = compOut.IndexOf(ipaddress);
          // Looks for "00-" only within the 40 characters after the IP. A MAC that does not start
          // with 00 is therefore not found; IndexOf returns -1, Substring throws, and the method
          // yields string.Empty.
          int indexMAC = compOut.IndexOf("00-", indexIP, 40);
          macString = compOut.Substring(indexMAC, 17);
        }

        if (macString.Contains("00-"))
          return macString;
        else
          return string.Empty;
      }
      catch
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Stops the Talrelor Service
    /// </summary>
    public static void StopTalrelorService()
    {
      try
      {
        // The service is stopped only when a process named TalrelorService exists. Errors,
        // including a timeout after 30 s, are swallowed, so loading goes ahead either way.
        if (Process.GetProcessesByName("TalrelorService").Length > 0)
        {// If the Talrelor Service is running:
          using (ServiceController sc = new ServiceController("TalrelorService"))
          {// Stop it
            TimeSpan timeout = TimeSpan.FromMilliseconds(30000);
            sc.Stop();
            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Determines whether the specified flash header is an old (APCS) instrument.
    /// </summary>
    /// <param name="fh">The fh.</param>
    /// <returns>
    /// 	<c>true</c> if the specified flash header is an old instrument; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsOldInstrument(FlashHeader fh)
    {
      try
      {
        // Old (APCS) instruments have byte 1 of prodIDExt equal to PersonalityID, with
        // BitConverter using the machine byte order. If anything throws, the header is treated as
        // old.
        return BitConverter.GetBytes(fh.prodIDExt)[1] == fh.PersonalityID;
      }
      catch
      {
        return true;
      }
    }

    /// <summary>
    /// Determines whether the specified flash header is a bootloader.
    /// </summary>
    /// <param name="fh">The fh.</param>
    /// <returns>
    /// 	<c>true</c> if the specified flash header is a boot loader; otherwise, <c>false</c>.
    /// </returns>
    private static bool IsBootLoader(FlashHeader fh)
    {
      return !fh.ItisApplication;
    }

    /// <summary>
    /// Gets the version from a string.
    /// </summary>
    /// <param name="versionString">The version string.</param>
    /// <returns></returns>
    private static Version GetVersionFromString(string versionString)
    {
      try
      {
        // Captures the first run of digits in major.minor with optional build and revision,
        // preceded by the start of the string or a character other than a digit, comma, space or
        // dot.
        string pattern = @".*(?:(?:[^0-9, \.]{1})|(?:^))(?<version>(?<major>[0-9]+)\.(?<minor>[0-9]+)(?:\.(?<build>[0-9]+))?(?:\.(?<revision>[0-9]+))?){1}.*";
        Regex regex = new Regex(pattern);
        Match regMatch = regex.Match(versionString);

        // Group Value is never null, so a string with no version reaches the Version constructor
        // with an empty string. That throws, and the catch returns null.
        if (regMatch.Groups["version"].Value != null)
        {
          Version tempVersion = new Version(regMatch.Groups["version"].Value);
          return new Version(tempVersion.Major, tempVersion.Minor);
        }

        return null;
      }
      catch
      {
        return null;
      }
    }

    #region File Search Properties
    /// <summary>
    /// Gets or sets the absolute path to Instrument Loader/Updater configuration XML Document.
    /// </summary>
    public string ConfigFileName
    {
      get
      {
        return _ConfigFileName;
      }
      set
      {
        try
        {
          // Setting the same existing path again clears ConfigFileName instead of keeping it, and
          // no reload is queued.
          if (File.Exists(value) && _ConfigFileName != value)
          {
            _ConfigFileName = value;
            // Parsing runs on a pool thread. Readers must wait on configInitialized before using
            // the lookup tables.
            configInitialized = false;
            ThreadPool.QueueUserWorkItem(initializeConfig, _ConfigFileName);
          }
          else
          {
            _ConfigFileName = string.Empty;
          }
        }
        catch
        {
          _ConfigFileName = string.Empty;
        }
      }
    }

    /// <summary>
    /// Initializes the configuration.
    /// </summary>
    /// <param name="configDocFilename">The configuration doc filename.</param>
    private void initializeConfig(object configDocFilename)
    {
      try
      {
        using (XmlTextReader reader = new XmlTextReader((string)configDocFilename))
        {
          reader.WhitespaceHandling = WhitespaceHandling.Significant;

          // Read instrument types
          try
          {
            if (reader.Name == "Instruments" || reader.ReadToFollowing("Instruments"))
            {
              string currentInstrumentType = string.Empty;
              while (reader.Read())
              {
                if (reader.Name == "Instruments")
                  break;

                // Inside Instruments, every element name that is not LoaderType or DefaultFileName
                // becomes the current instrument type, so these must be nested under their type
                // element. The first value read for a type wins.
                if (reader.Name != "LoaderType" && reader.Name != "DefaultFileName")
                {
                  currentInstrumentType = reader.Name;
                }
                else
                {
                  if (reader.Name == "LoaderType")
                  {
                    if (!iLoaderNameLookup.ContainsKey(currentInstrumentType))
                      iLoaderNameLookup.Add(currentInstrumentType, reader.ReadElementContentAsString());
                  }

                  if (reader.Name == "DefaultFileName")
                  {
                    if (!firmwareFileNameLookup.ContainsKey(currentInstrumentType))
                      firmwareFileNameLookup.Add(currentInstrumentType, reader.ReadElementContentAsString());
                  }
                }
              }
            }
          }
          catch
          {
          }

          // Read Loader Types
          try
          {
            if (reader.Name == "Loaders" || reader.ReadToFollowing("Loaders"))
            {
              string currentLoaderType = string.Empty;
              while (reader.Read())
              {
                if (reader.Name == "Loaders")
                  break;

                if (reader.Name != "LoaderModule" && reader.Name != "Class" && reader.Name != "Options")
                {
                  currentLoaderType = reader.Name;
                }
                else if (reader.Name == "LoaderModule")
                {
                  string loaderModule = Path.Combine(BinDirectory, reader.ReadElementContentAsString());
                  // This reads Class as the next element right after LoaderModule, so the config
                  // must list Class directly after LoaderModule.
                  string loaderClass = reader.ReadElementContentAsString();
                  if (iLoaderLookup.ContainsKey(currentLoaderType))
                    continue;
                  else
                  {
                    try
                    {
                      // The module path is resolved against BinDirectory. A module that fails to
                      // load is skipped, and that loader type stays unregistered.
                      Assembly a = Assembly.LoadFile(loaderModule);
                      iLoaderLookup.Add(currentLoaderType, a.GetType(loaderClass));
                    }
                    catch
                    {
                    }
                  }
                }
              }
            }
          }
          catch
          {
          }

          // Read filtered type list.
          try
          {
            if (reader.Name == "FilteredTypes" || reader.ReadToFollowing("FilteredTypes"))
            {
              // Forward Read past the first element.
              reader.Read();
              // Loops until the closing FilteredTypes tag or the end of the document.
              // ReadElementContentAsString already moves the reader forward, so no extra Read is
              // done after it.
              while (true)
              {
                if (reader.Name == "FilteredTypes")
                {
                  // End Reading
                  break;
                }
                else if (reader.Name == "InstrumentType" && reader.IsStartElement())
                {
                  string instrType = reader.ReadElementContentAsString();
                  if (!string.IsNullOrEmpty(instrType) && !filteredTypes.Contains(instrType))
                  {
                    filteredTypes.Add(instrType);
                  }
                }
                else
                {
                  if (!reader.Read())
                    break;
                }
              }
            }
          }
          catch (Exception)
          { }
        }
      }
      catch (Exception)
      { }
      finally
      {// Indicate that the XML configuration file loading finished
        configInitialized = true;
      }
    }

    /// <summary>
    /// Gets or sets the absolute path to the APCS Directory.
    /// </summary>
    public string InstallDirectory
    {
      get
      {
        return _InstallDirectory;
      }
      set
      {
        _InstallDirectory = value;
      }
    }

    /// <summary>
    /// Gets the absolute path to the Bin Directory.
    /// </summary>
    public string BinDirectory
    {
      get
      {
        return Path.Combine(_InstallDirectory, "Bin");
      }
    }

    /// <summary>
    /// Gets or sets the absolute path to the directory to scan for firmware files.
    /// </summary>
    public string FirmwareSearchPath
    {
      get
      {
        return _FirmwareSearchPath;
      }
      set
      {
        if (Directory.Exists(value))
          _FirmwareSearchPath = value;
        else
          _FirmwareSearchPath = string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets the firmware file path found during discovery.
    /// </summary>
    public string[] FirmwareFilePaths
    {
      get
      {
        return _FirmwareFilePaths;
      }
      set
      {
        _FirmwareFilePaths = value;
      }
    }

    /// <summary>
    /// Gets the file header information.
    /// </summary>
    public Dictionary<string, FlashHeader> FileFlashHeaders
    {
      get
      {
        return _FileFlashHeaders;
      }
    }

    /// <summary>
    /// Gets the loading information for the instruments.
    /// </summary>
    public Dictionary<string, InstrumentLoadingInfo> LoadingInfos
    {
      get
      {
        return _LoadingInfos;
      }
    }
    #endregion

    #region Overall Progress Property
    /// <summary>
    /// Gets the total percent complete.
    /// </summary>
    /// <value>
    /// The total percent complete.
    /// </value>
    public int TotalPercentComplete
    {
      get
      {
        try
        {
          double total = 0;
          double count = 0;
          foreach (InstrumentLoadingInfo info in LoadingInfos.Values)
          {
            if (info.IsLoading)
            {
              count += 1;
              total += info.PercentComplete;
            }
          }

          // Averages only the instruments that have entered loading. Example: 40 and 75 give 57.5,
          // floored to 57. With none loading the result is 0.
          if (count > 0)
            total /= count;
          else
            return 0;

          return (int)Math.Floor(total);
        }
        catch
        {
          return 0;
        }
      }
    }
    #endregion

    #region Events and Delegates
    public class DiscoveryEventArgs : EventArgs
    {
      private DiscoveryType _DiscoveryType = DiscoveryType.TalrelorDHCP;
      private string _DiscoveryXml = "";

      public DiscoveryEventArgs(string discoveryXml)
      {
        _DiscoveryXml = discoveryXml;
      }

      public DiscoveryEventArgs(string discoveryXml, DiscoveryType discoveryType)
      {
        _DiscoveryXml = discoveryXml;
        _DiscoveryType = discoveryType;
      }

      public DiscoveryType DiscoveryType
      {
        get
        {
          return _DiscoveryType;
        }
        set
        {
          _DiscoveryType = value;
        }
      }

      public string DiscoveryXml
      {
        get
        {
          return _DiscoveryXml;
        }
      }
    }

    /// <summary>
    /// Discovery types.
    /// </summary>
    public enum DiscoveryType : int
    {
      TalrelorDHCP = 0,
      Scanning = 1
    }

    /// <summary>
    /// Event that fires when discovery first begins.
    /// </summary>
    public event EventHandler<DiscoveryEventArgs> DiscoveryStarted;

    /// <summary>
    /// Event that fires when discovery is completely finished.
    /// </summary>
    public event EventHandler<DiscoveryEventArgs> DiscoveryFinished;

    /// <summary>
    /// Raises the DiscoveryStarted Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnDiscoveryStarted(DiscoveryEventArgs args)
    {
      if (DiscoveryStarted != null)
        DiscoveryStarted(this, args);
    }

    /// <summary>
    /// Raises the DiscoveryFinished Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnDiscoveryFinished(DiscoveryEventArgs args)
    {
      if (DiscoveryFinished != null)
        DiscoveryFinished(this, args);
    }

    /// <summary>
    /// Event that fires when the header retrieval first begins.
    /// </summary>
    public event EventHandler RetrieveFileFlashHeadersStarted;

    /// <summary>
    /// Event that fires when the header retrieval finishes.
    /// </summary>
    public event EventHandler RetrieveFileFlashHeadersFinished;

    /// <summary>
    /// Raises the RetrieveFileFlashHeadersStarted Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnRetrieveFileFlashHeadersStarted(EventArgs args)
    {
      if (RetrieveFileFlashHeadersStarted != null)
        RetrieveFileFlashHeadersStarted(this, args);
    }

    /// <summary>
    /// Raises the RetrieveFileFlashHeadersFinished Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnRetrieveFileFlashHeadersFinished(EventArgs args)
    {
      if (RetrieveFileFlashHeadersFinished != null)
        RetrieveFileFlashHeadersFinished(this, args);
    }

    /// <summary>
    /// Event that fires when the Instrument header retrieval first begins.
    /// </summary>
    public event EventHandler RetrieveInstrumentFlashHeadersStarted;

    /// <summary>
    /// Event that fires when the Instrument header retrieval finishes.
    /// </summary>
    public event EventHandler RetrieveInstrumentFlashHeadersFinished;

    /// <summary>
    /// Raises the RetrieveInstrumentFlashHeadersStarted Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnRetrieveInstrumentFlashHeadersStarted(EventArgs args)
    {
      if (RetrieveInstrumentFlashHeadersStarted != null)
        RetrieveInstrumentFlashHeadersStarted(this, args);
    }

    /// <summary>
    /// Raises the RetrieveInstrumentFlashHeadersFinished Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnRetrieveInstrumentFlashHeadersFinished(EventArgs args)
    {
      if (RetrieveInstrumentFlashHeadersFinished != null)
        RetrieveInstrumentFlashHeadersFinished(this, args);
    }

    /// <summary>
    /// Event that fires when the version checking first begins.
    /// </summary>
    public event EventHandler DeturmineVersionsStarted;

    /// <summary>
    /// Event that fires when the version checking finishes.
    /// </summary>
    public event EventHandler DeturmineVersionsFinished;

    /// <summary>
    /// Raises the DeturmineVersionsStarted Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnDeturmineVersionsStarted(EventArgs args)
    {
      if (DeturmineVersionsStarted != null)
        DeturmineVersionsStarted(this, args);
    }

    /// <summary>
    /// Raises the DeturmineVersionsFinished Event
    /// </summary>
    /// <param name="args"></param>
    protected virtual void OnDeturmineVersionsFinished(EventArgs args)
    {
      if (DeturmineVersionsFinished != null)
        DeturmineVersionsFinished(this, args);
    }
    #endregion

    /// <summary>
    /// Runs the detection.
    /// </summary>
    /// <returns>true if instruments where detected; otherwise false.</returns>
    public bool DetectAndProcessInstruments()
    {
      ThreadPool.QueueUserWorkItem(talrelorDHCPDiscover);
      // Files are listed synchronously before header reading is queued, so retrieveFileHeaders
      // always sees a non-null array.
      _FirmwareFilePaths = FindSFTFiles();
      ThreadPool.QueueUserWorkItem(retrieveFileHeaders, true);
      return true;
    }

    /// <summary>
    /// Starts the deturmination of versions.
    /// </summary>
    public void DeturmineVersions()
    {
      ThreadPool.QueueUserWorkItem(deturmineVersions);
    }

    /// <summary>
    /// Loads the firmwares.
    /// </summary>
    public void LoadFirmwares()
    {
      foreach (InstrumentLoadingInfo info in LoadingInfos.Values)
      {
        if (info.IsMarkedForUpdate)
        {
          // Deep sleep time to let everything catch up and for the user to be able to see any information displayed at the same time.
          System.Threading.Thread.Sleep(2000);

          if (info.ILoaderInfo == null)
            continue;
          if (!info.ILoaderInfo.Online)
            continue;

          if (CopySFTtoDefaultDirectory)
          {
            try
            {// Attempt to copy the desired SFT file to the default firmware search path as long as its on a different root.
              // The copy is skipped when the file is on the same root as the search path, and any
              // copy failure is ignored.
              if (Path.GetPathRoot(info.SelectedFilePath) != Path.GetPathRoot(FirmwareSearchPath))
              {
                File.Copy(info.SelectedFilePath, Path.Combine(FirmwareSearchPath, Path.GetFileName(info.SelectedFilePath)), true);
              }
            }
            catch (Exception)
            { }
          }

          // Stop the TalrelorService so the Instrument doesn't reset by mistake.
          StopTalrelorService();

          // Prepare the instrument for loading.
          if (info.ILoaderInfo.State == LoadingState.NotPrepared)
            if (!(info.ILoaderInfo.PrepareLoad()))
              continue;

          // Enter into "Raw" loading mode. User must have hooked up to an event to actually start loading.
          if (info.ILoaderInfo.State == LoadingState.Prepared)
            info.StartLoad();
          else
            continue;
        }
      }
    }

    #region DHCP Handling
    /// <summary>
    /// WDHCPs the discover.
    /// Helper overload for threads.
    /// </summary>
    /// <param name="o">The o.</param>
    private void talrelorDHCPDiscover(object o)
    {
      talrelorDHCPDiscover();
    }

    private void talrelorDHCPDiscover()
    {
      // Blocks this worker until WDHCPDiscover has stored a non-empty result. If WDHCPDiscover was
      // never called, or the scan keeps returning an empty string, this loop never ends and
      // nothing below runs.
      while (esc == null || string.IsNullOrEmpty(_DiscoveryXml))
      {// Wait until the thread has successfully ran.
        System.Threading.Thread.Sleep(50);
      }

      // Filter out instrument types that we're not interested in
      XmlDocument xdoc = new XmlDocument();
      xdoc.LoadXml(_DiscoveryXml);
      // Filtering runs before the IP list is built, so instruments of a filtered type never get an
      // InstrumentLoadingInfo entry and are never queried for a flash header.
      filterDHCPXml(xdoc);


      // Write up a list of IP Addresses...
      List<string> ips = new List<string>();
      foreach (XmlNode node in xdoc.DocumentElement.ChildNodes)
      {
        if (node.Name == "Instrument")
        {
          ips.Add(node["Address"].InnerText);
          if (!_LoadingInfos.ContainsKey(node["Address"].InnerText))
            _LoadingInfos.Add(node["Address"].InnerText, new InstrumentLoadingInfo());
          
          string shortName = node["ShortName"].InnerText;
          string ipAddress = node["Address"].InnerText;

          _LoadingInfos[ipAddress].WDHCPInstrumentInfo.IPAddress = ipAddress;
          _LoadingInfos[ipAddress].WDHCPInstrumentInfo.InstrumentName = node["Name"].InnerText;
          _LoadingInfos[ipAddress].WDHCPInstrumentInfo.InstrumentShortName = shortName;
          _LoadingInfos[ipAddress].WDHCPInstrumentInfo.InstrumentID = node["ID"].InnerText;
          _LoadingInfos[ipAddress].WDHCPInstrumentInfo.InstrumentSerialNumber = node["SerialNumber"].InnerText;
          _LoadingInfos[ipAddress].WDHCPInstrumentInfo.InstrumentVersion = node["Version"].InnerText;
        }
      }

      // Raise the completed Event
      OnDiscoveryFinished(new DiscoveryEventArgs(_DiscoveryXml, DiscoveryType.TalrelorDHCP));
      // Runs on this same pool thread after DiscoveryFinished returns, so handlers of that event
      // see the LoadingInfos entries before their flash headers are filled in.
      retrieveInstrumentFlashHeaders(ips.ToArray());
    }

    private void filterDHCPXml(XmlDocument dhcpXml)
    {
      // Waits for initializeConfig to set configInitialized. That flag is set in a finally block,
      // so a broken configuration file still releases this wait, just with an empty filter list,
      // and a missing or unset one never holds it.
      while (!configInitialized)
      {// Wait until the XML configuration has been initialized
        System.Threading.Thread.Sleep(50);
      }

      try
      {
        // Find the nodes which are to be removed.
        List<XmlNode> nodesForRemoval = new List<XmlNode>();
        foreach (XmlNode node in dhcpXml.DocumentElement.ChildNodes)
        {
          if (node.Name == "Instrument")
          {
            if (filteredTypes.Contains(node["ShortName"].InnerText)) 
              nodesForRemoval.Add(node);
          }
        }

        // Remove the nodes
        foreach (XmlNode node in nodesForRemoval)
        {
          dhcpXml.DocumentElement.RemoveChild(node);
        }
      }
      catch
      { }
    }
    #endregion

    #region Header Retrieval
    /// <summary>
    /// Retrieves the file headers.
    /// </summary>
    /// <param name="async">Whether the retrieval events are raised.</param>
    private void retrieveFileHeaders(object async)
    {
      if ((bool)async)
        OnRetrieveFileFlashHeadersStarted(new EventArgs());
      foreach (string path in _FirmwareFilePaths)
      {
        if (!File.Exists(path))
          continue;

        // A header for a path already present is replaced, so calling this again refreshes changed
        // files.
        FlashHeader fho = new FlashHeader(path);
        if (_FileFlashHeaders.ContainsKey(path))
          _FileFlashHeaders.Remove(path);

        _FileFlashHeaders.Add(path, fho);
      }
      if ((bool)async)
        OnRetrieveFileFlashHeadersFinished(new EventArgs());
    }

    private void retrieveInstrumentFlashHeaders(string[] ipaddresses)
    {
      OnRetrieveInstrumentFlashHeadersStarted(new EventArgs());
      InstrumentCommunications ic = new InstrumentCommunications();

      foreach (string ip in ipaddresses)
      {
        if (!_LoadingInfos.ContainsKey(ip))
          _LoadingInfos.Add(ip, new InstrumentLoadingInfo());

        string instrName = _LoadingInfos[ip].WDHCPInstrumentInfo.InstrumentShortName;
        // Config keys use '_' in place of '/', so the short name is changed the same way before
        // any lookup.
        instrName = instrName.Replace('/', '_'); // Some instruments are named [ACE/HPLC] instead of [ACE_HPLC]

        if (_LoadingInfos[ip].InstrumentFlashHeader == null)
        {
          if (iLoaderNameLookup.ContainsKey(instrName))
            _LoadingInfos[ip].LoaderType = iLoaderNameLookup[instrName];

          // When there is no config entry, LoaderType stays at its default of ElleRel.
          if (iLoaderLookup.ContainsKey(_LoadingInfos[ip].LoaderType))
              _LoadingInfos[ip].ILoaderInfo = (ILoaderBase)Activator.CreateInstance(iLoaderLookup[_LoadingInfos[ip].LoaderType]);
          
          if (_LoadingInfos[ip].LoaderType == "ElleRel")
          {
            FlashHeader fh = ic.GetFlashHeader(ip);

            if (!_LoadingInfos.ContainsKey(ip))
              _LoadingInfos.Add(ip, new InstrumentLoadingInfo());

            _LoadingInfos[ip].InstrumentFlashHeader = fh;
          }
          else // Custom!
          {
            // Custom loaders take their file only from the DefaultFileName config entry. A type
            // without an entry gets no file, and a loader type whose module did not load no loader.
            if (firmwareFileNameLookup.ContainsKey(instrName))
              _LoadingInfos[ip].SelectFilePath(Path.Combine(FirmwareSearchPath, firmwareFileNameLookup[instrName]), false);
            if (_LoadingInfos[ip].ILoaderInfo != null)
              _LoadingInfos[ip].ILoaderInfo.IPAddress = ip;
          }
        }
      }

      // Raised after the loop even when no instrument was processed, so a listener is always told
      // that the header retrieval ended.
      OnRetrieveInstrumentFlashHeadersFinished(new EventArgs());
    }
    #endregion




    #region Algorithm

    /// <summary>
    /// Handles the deturminment of firmware versions.
    /// </summary>
    /// <param name="o">The o.</param>
    private void deturmineVersions(object o)
    {
      // Non-blocking entry means a second DeturmineVersions request made while one is still
      // running returns at once, without raising either event.
      if (!Monitor.TryEnter(dvLock))
        return;

      OnDeturmineVersionsStarted(new EventArgs());

      // Enumerating _LoadingInfos.Keys throws if discovery adds an entry at the same time. That
      // exception escapes the per-item try block.
      foreach (string address in _LoadingInfos.Keys)
      {
        try
        {
          InstrumentLoadingInfo info = _LoadingInfos[address];
          if (info.ILoaderInfo != null)
          {
            if (info.ILoaderInfo.Online)
              deturmineILIVersions(info);
          }
        }
        catch
        { }
      }

      OnDeturmineVersionsFinished(new EventArgs());

      // Monitor.Exit is not in a finally block. The per-address try/catch keeps most exceptions
      // out, but one thrown by an event handler would leave dvLock held.
      Monitor.Exit(dvLock);
    }

    /// <summary>
    /// Deturmines the firmware version which should be used to load instrument if ILoaderInfo is being used.
    /// </summary>
    /// <param name="info">The info.</param>
    public void deturmineILIVersions(InstrumentLoadingInfo info)
    {
      // Version selection depends on the config lookups, so it waits for initializeConfig in the
      // same way as filterDHCPXml.
      while (!configInitialized)
      {
        System.Threading.Thread.Sleep(50);
      }

      if (info.InstrumentFlashHeader != null)
      {
        // Fetch the information about the instrument's firmware
        FlashHeader fho = info.InstrumentFlashHeader;
        bool isBootLoader = IsBootLoader(fho);
        bool isOldInstrument = IsOldInstrument(fho);
        Version installedVersion = GetVersionFromString(fho.Version);
        // FirmwareLoader config file overrides
        if (!DisableSFTConfigOverrides && firmwareFileNameLookup.ContainsKey(info.WDHCPInstrumentInfo.InstrumentShortName.Replace('/', '_')))
        {// The firmwareFileNameLookup key will always have Instrument's '/' replaced with '_'
          string path = firmwareFileNameLookup[info.WDHCPInstrumentInfo.InstrumentShortName.Replace('/', '_')];
          path = Path.Combine(FirmwareSearchPath, path);
          FlashHeader override_fh = FlashHeader.Create(path);
          if (override_fh != null)
          {
            if (fho.PersonalityID == override_fh.PersonalityID)
            {
              if (isOldInstrument)
              {
                // On an old instrument a bootloader accepts the override file whatever its CPUID.
                // A newer instrument also needs ProductID to match.
                if (fho.CPUID >= override_fh.CPUID || isBootLoader)
                {
                  info.FileFlashHeaders[path] = override_fh;
                }
              }
              else
              {
                if (fho.CPUID >= override_fh.CPUID)
                {
                  if (fho.ProductID == override_fh.ProductID)
                  {
                    info.FileFlashHeaders[path] = override_fh;
                  }
                }
              }
            }
          }
        }
        // Wade through filesystem for firmware decendents
        if (info.FileFlashHeaders.Count < 1)
        {
          // Only headers whose PersonalityID matches the instrument are considered. The rules
          // differ for old instruments and newer ones.
          foreach (string key in _FileFlashHeaders.Keys)
          {
            if (fho.PersonalityID == _FileFlashHeaders[key].PersonalityID)
            {// First and foremost check to be sure that the Personality ID of both match.
              FlashHeader fh = _FileFlashHeaders[key];

              if (isOldInstrument)
              { // Th only check for PID and CPUIDs against < the Flash File.
                // On an old instrument a bootloader skips both the CPUID check and the ProdName
                // check, so any file with a matching personality can be chosen.
                if (fho.CPUID < fh.CPUID && !isBootLoader)
                  continue;
                if (fho.ProdName != fh.ProdName && !isBootLoader)
                  continue;

                if (info.FileFlashHeaders.Keys.Count == 0)
                {
                  info.FileFlashHeaders.Add(key, fh);
                }
                else
                {
                  // This is awkward dictionary manipulation.
                  string[] keys = new string[info.FileFlashHeaders.Keys.Count];
                  info.FileFlashHeaders.Keys.CopyTo(keys, 0);

                  bool match = false;

                  // Check for ProductID matches
                  foreach (string foundKey in keys)
                  {
                    // A new ProductID is added next to the existing entries. A ProductID already
                    // present is instead settled by the version comparison below, where a higher
                    // version replaces the older entry.
                    if (fh.ProductID == info.FileFlashHeaders[foundKey].ProductID)
                      match = true;
                  }

                  if (!match)
                    info.FileFlashHeaders.Add(key, fh);

                  keys = new string[info.FileFlashHeaders.Keys.Count];
                  info.FileFlashHeaders.Keys.CopyTo(keys, 0);

                  // Check for version matches
                  foreach (string foundKey in keys)
                  {// Select the latest version out of the files found.
                    if (fh.ProductID != info.FileFlashHeaders[foundKey].ProductID)
                      continue;

                    Version ver1 = GetVersionFromString(info.FileFlashHeaders[foundKey].Version);
                    Version ver2 = GetVersionFromString(fh.Version);
                    if (ver1 < ver2)
                    {
                      info.FileFlashHeaders.Remove(foundKey);           // The higher version found will always replace.
                      if (!info.FileFlashHeaders.ContainsKey(key))
                        info.FileFlashHeaders.Add(key, fh);               // This final if should never happen, but I have it just in case.
                    }
                    else if (ver1 > ver2)
                    {
                      continue;
                    }
                    else
                    { // Versions are the same lets take look at the CRCs...
                      // When the versions are equal but the image check fields differ, both files
                      // are kept. That leaves more than one candidate, and the instrument is then
                      // handled by the multi-file branch.
                      if (info.FileFlashHeaders[foundKey].IMGcheckField != fh.IMGcheckField)
                      {
                        if (!info.FileFlashHeaders.ContainsKey(key))
                          info.FileFlashHeaders.Add(key, fh);
                      }
                    }
                  }
                }
              }
              else
              { // This is an Empower instrument which cares about everything.
                // Newer instruments need a file CPUID no higher than the instrument's own and an
                // exact ProductID match.
                if (fho.CPUID < fh.CPUID || fh.ProductID != fho.ProductID)
                  continue;

                if (info.FileFlashHeaders.Keys.Count == 0)
                {
                  info.FileFlashHeaders.Add(key, fh);
                }
                else
                {
                  // This is awkward dictionary manipulation.
                  string[] keys = new string[info.FileFlashHeaders.Keys.Count];
                  info.FileFlashHeaders.Keys.CopyTo(keys, 0);
                  foreach (string foundKey in keys)
                  {// Select the latest version out of the files found.
                    Version ver1 = GetVersionFromString(info.FileFlashHeaders[foundKey].Version);
                    Version ver2 = GetVersionFromString(fh.Version);
                    if (ver1 < ver2)
                    {
                      info.FileFlashHeaders.Remove(foundKey);         // The higher ver[version replaces
                      if (!info.FileFlashHeaders.ContainsKey(key))
                        info.FileFlashHeaders.Add(key, fh);           // Add the higher version
                    }
                    else if (ver1 > ver2)
                    {
                      continue;
                    }
                    else
                    { // Versions are the same lets take look at the CRCs...
                      // When the version is equal but the check field differs, the file is added
                      // once, as in the old-instrument branch above.
                      if (info.FileFlashHeaders[foundKey].IMGcheckField != fh.IMGcheckField)
                        if (!info.FileFlashHeaders.ContainsKey(key))
                          info.FileFlashHeaders.Add(key, fh);
                    }
                  }
                }
              }
            }
          }
        }

        // Choose the proper file and determine whether we increment the Current and Versions Indicators.
        if (info.FileFlashHeaders.Count == 1)
        { // If there is only one firmware file exists which is capible of updating the instrument.
          IEnumerator<string> enumerator = info.FileFlashHeaders.Keys.GetEnumerator();
          enumerator.MoveNext();
          string path = enumerator.Current;
          info.SelectFilePath(path, false);

          // This is a forced firmware load so you want to set Current to false.
          if (isBootLoader)
            info.IsCurrent = false;
          else
          {
            Version fileVer = GetVersionFromString(info.FileFlashHeaders[path].Version);
            // Equal versions are compared by image check field. Example: both read 3.1, checks
            // 0x1A and 0x1B, so the unit is not current.
            if (fileVer < installedVersion)
              info.IsCurrent = true;
            else if (fileVer > installedVersion)
              info.IsCurrent = false;
            else
            {// Fileversion is equal to installed version.
              if (info.InstrumentFlashHeader.IMGcheckField != info.FileFlashHeaders[path].IMGcheckField)
                info.IsCurrent = false;
              else
                info.IsCurrent = true;
            }
          }
        }
        else if (info.FileFlashHeaders.Count > 1)
        { // There are multiple firmware files for this instrument.
          if (isBootLoader)
            info.IsCurrent = false;
          else
          {
            // With several candidates the unit counts as current only if no file is newer than the
            // installed version and no file of equal version has a different check field.
            bool current = true;
            foreach (FlashHeader fh in info.FileFlashHeaders.Values)
            {
              Version fileVer = GetVersionFromString(fh.Version);
              if (fileVer > installedVersion)
              {
                current = false;
                break;
              }
              else if (fileVer == installedVersion)
              {
                if (info.InstrumentFlashHeader.IMGcheckField != fh.IMGcheckField)
                {
                  current = false;
                  break;
                }
              }
            }

            info.IsCurrent = current;
          }
        }
      }
      else
      { // ILoaderInfo should take care of the version information (or lack of file).
        if (info.IsFilePathSelected)
        {
          try
          {
            Version fileVersion = GetVersionFromString(info.ILoaderInfo.FileVersion);
            Version instrumentVersion = GetVersionFromString(info.ILoaderInfo.InstrumentVersion);

            if (fileVersion > instrumentVersion)
              info.IsCurrent = false;
            else if (fileVersion < instrumentVersion)
              info.IsCurrent = true;
            else
            {
              if (info.ILoaderInfo.FileChecksum != info.ILoaderInfo.InstrumentChecksum)
                info.IsCurrent = false;
              else
                info.IsCurrent = true;
            }

            // Only this path sets IsMarkedForUpdate. The flash-header path above leaves the choice
            // to the caller.
            info.IsMarkedForUpdate = !info.IsCurrent;
          }
          catch
          {
            // Any failure while reading versions leaves the unit neither current nor marked, so
            // LoadFirmwares skips it.
            info.IsCurrent = false;
            info.IsMarkedForUpdate = false;
          }
        }
        else
        {
          info.IsCurrent = false;
          info.IsMarkedForUpdate = false;
          info.IsSupported = false;
        }
      }
    }
    #endregion

    #region File IO
    /// <summary>
    /// Finds the SFT files.
    /// </summary>
    /// <returns>array of firmware file paths</returns>
    private string[] FindSFTFiles()
    {
      string[] firmwarePaths = null;
      // When no valid search path is set, only the working directory is searched, without
      // subfolders. Otherwise all subfolders are searched.
      if (_FirmwareSearchPath == string.Empty || !Directory.Exists(_FirmwareSearchPath))
      {
        firmwarePaths = Directory.GetFiles(Environment.CurrentDirectory, "*.sft", SearchOption.TopDirectoryOnly);
      }
      else
      {
        firmwarePaths = Directory.GetFiles(_FirmwareSearchPath, "*.sft", SearchOption.AllDirectories);
      }
      return firmwarePaths;
    }
    #endregion

    #region Nested Class: InstrumentLoadingInfo
    /// <summary>
    /// Nested class used to store information about a particular IP Address
    /// </summary>
    public class InstrumentLoadingInfo
    {
      /// <summary>
      /// Internal variable containing the loader type.
      /// </summary>
      private string _LoaderType = "ElleRel";
      /// <summary>
      /// Internal variable containing the instrument information.
      /// </summary>
      private WDHCPInstrumentInfo _WDHCPInstrumentInfo = new WDHCPInstrumentInfo();
      /// <summary>
      /// Internal variable containing firmware header.
      /// </summary>
      private FlashHeader _InstrumentFlashHeader = null;
      /// <summary>
      /// Internal variable containing the selected file path.
      /// </summary>
      private string _SelectedFilePath = String.Empty;
      /// <summary>
      /// Internal variable containing the dictionary of discovered file headers.
      /// </summary>
      private Dictionary<string, FlashHeader> _FileFlashHeaders = new Dictionary<string, FlashHeader>();
      /// <summary>
      /// Internal variable indicating whether fimware version is current.
      /// </summary>
      private bool _IsCurrent = false;
      /// <summary>
      /// Internal variable containing auto Update logic facilitator.
      /// </summary>
      private bool _IsMarkedForUpdate = false;
      /// <summary>
      /// Internal variable indicting whether firmware is currently loading.
      /// </summary>
      private bool _IsLoading = false;
      /// <summary>
      /// Internal variable indicating whether the firmware loading and updating is supported.
      /// </summary>
      private bool _IsSupported = true;
      /// <summary>
      /// Internal variable containing the loader object.
      /// </summary>
      private ILoaderBase _ILoaderInfo = null;
      /// <summary>
      /// Internal variable which is used to check that the IPAddress in ILoaderInfo has been initialized to this.IPAddress.
      /// </summary>
      private bool ipInitialized = false;
      /// <summary>
      /// The loading thread object.
      /// </summary>
      public Thread LoadingThread = null;

      /// <summary>
      /// Gets or sets the IPAddress.
      /// </summary>
      public string IPAddress
      {
        get
        {
          return _WDHCPInstrumentInfo.IPAddress;
        }
        // The setter does nothing. The IP always comes from WDHCPInstrumentInfo.
        set
        {
        }
      }

      /// <summary>
      /// Gets or sets the type of the loader.
      /// </summary>
      /// <value>
      /// The type of the loader.
      /// </value>
      public string LoaderType
      {
        get
        {
          return _LoaderType;
        }
        set
        {
          _LoaderType = value;
        }
      }

      /// <summary>
      /// Gets or sets the WDHCP instrument info.
      /// </summary>
      /// <value>
      /// The WDHCP instrument info.
      /// </value>
      public WDHCPInstrumentInfo WDHCPInstrumentInfo
      {
        get
        {
          return _WDHCPInstrumentInfo;
        }
        set
        {
          _WDHCPInstrumentInfo = value;
        }
      }

      /// <summary>
      /// Gets or sets the firmware info.
      /// </summary>
      public FlashHeader InstrumentFlashHeader
      {
        get
        {
          return _InstrumentFlashHeader;
        }
        set
        {
          _InstrumentFlashHeader = value;
        }
      }

      /// <summary>
      /// Gets or sets the selected file path.
      /// </summary>
      public string SelectedFilePath
      {
        get
        {
          return _SelectedFilePath;
        }
        set
        {
          _SelectedFilePath = value;
        }
      }

      /// <summary>
      /// Gets a value indicating whether a file is selected for loading.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is file path selected; otherwise, <c>false</c>.
      /// </value>
      public bool IsFilePathSelected
      {
        get
        {
          if (_SelectedFilePath == string.Empty)
            return false;
          else
            return true;
        }
      }

      /// <summary>
      /// Gets or sets the file header.
      /// </summary>
      public Dictionary<string, FlashHeader> FileFlashHeaders
      {
        get
        {
          return _FileFlashHeaders;
        }
      }

      /// <summary>
      /// Selects the file path.
      /// </summary>
      /// <param name="filepath">The filepath.</param>
      public bool SelectFilePath(string filepath, bool checkIDs)
      {
        try
        {
          // An empty path clears the selection and always succeeds.
          if (filepath == string.Empty)
          {
            _SelectedFilePath = string.Empty;
            return true;
          }

          // Check for file existence
          if (!File.Exists(filepath))
            return false;

          // Add the file to our memory and check its information.
          if (LoaderType == "ElleRel" && !_FileFlashHeaders.ContainsKey(filepath))
            _FileFlashHeaders.Add(filepath, new FlashHeader(filepath));

          // Check for versioning information for correct firmware loading.
          if (!LoaderUtility.OverrideValidation)
          {
            // Check ILoaderInfo
            if (ILoaderInfo != null)
            {
              ILoaderInfo.FilePath = filepath;
              Version fileVersion = LoaderUtility.GetVersionFromString(ILoaderInfo.FileVersion);
              if (fileVersion == null)
              {
                // A file whose version cannot be parsed is rejected, and the loader is pointed
                // back at the previously selected path.
                ILoaderInfo.FilePath = _SelectedFilePath;
                return false;
              }
            }

            if (checkIDs)
            {
              if (LoaderType == "ElleRel")
              {
                // Old instruments skip the ProductID check but still need PersonalityID to match
                // and the file CPUID to be no higher than the instrument's. A rejected file
                // points the loader back at the previously selected path.
                if (InstrumentFlashHeader.PersonalityID != FileFlashHeaders[filepath].PersonalityID
                  || (!LoaderUtility.IsOldInstrument(InstrumentFlashHeader) && InstrumentFlashHeader.ProductID != FileFlashHeaders[filepath].ProductID)
                  || InstrumentFlashHeader.CPUID < FileFlashHeaders[filepath].CPUID)
                {
                  if (ILoaderInfo != null)
                    ILoaderInfo.FilePath = _SelectedFilePath;
                  return false;
                }
              }
            }
          }
          else
          {
            if (ILoaderInfo != null)
              ILoaderInfo.FilePath = filepath;
          }

          _SelectedFilePath = filepath;
          return true;
        }
        catch
        {
          return false;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the firmware version is current.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is current; otherwise, <c>false</c>.
      /// </value>
      public bool IsCurrent
      {
        get
        {
          return _IsCurrent;
        }
        set
        {
          _IsCurrent = value;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether this instance is marked for update.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is marked for update; otherwise, <c>false</c>.
      /// </value>
      public bool IsMarkedForUpdate
      {
        get
        {
          return _IsMarkedForUpdate;
        }
        set
        {
          _IsMarkedForUpdate = value;
        }
      }

      /// <summary>
      /// Gets a value indicating whether firmware is loading.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is loading; otherwise, <c>false</c>.
      /// </value>
      public bool IsLoading
      {
        get
        {
          return _IsLoading;
        }
      }

      /// <summary>
      /// Gets or sets a value indicating whether firmware updating is supported.
      /// </summary>
      /// <value>
      /// 	<c>true</c> if this instance is loading; otherwise, <c>false</c>.
      /// </value>
      public bool IsSupported
      {
        get
        {
          return _IsSupported;
        }
        set
        {
          _IsSupported = value;
        }
      }

      /// <summary>
      /// Gets or sets the ILoaderInfo object for this instrument.
      /// </summary>
      public ILoaderBase ILoaderInfo
      {
        get
        {
          if (!ipInitialized)
          {
            if (_ILoaderInfo != null)
            {
              // The loader's IP is copied in lazily once discovery has set it. The flag then stops
              // the copy from being repeated on every get.
              if (!string.IsNullOrEmpty(IPAddress) && (string.IsNullOrEmpty(_ILoaderInfo.IPAddress) || _ILoaderInfo.IPAddress != IPAddress))
              {
                _ILoaderInfo.IPAddress = IPAddress;
              }

              if (!string.IsNullOrEmpty(_ILoaderInfo.IPAddress) && _ILoaderInfo.IPAddress == IPAddress)
              {
                ipInitialized = true;
              }
            }
          }
          return _ILoaderInfo;
        }
        set
        {
          _ILoaderInfo = value;
          // Assigning null throws at this line. Assigning the same loader twice subscribes its
          // handlers twice.
          _ILoaderInfo.StateChanged += new EventHandler(_ILoaderInfo_StateChanged);
          _ILoaderInfo.PercentChanged += new EventHandler(_ILoaderInfo_PercentChanged);
        }
      }

      /// <summary>
      /// Gets the firmware loading state.
      /// </summary>
      public LoadingState State
      {
        get
        {
          if (_ILoaderInfo != null)
            return ILoaderInfo.State;
          else
            return LoadingState.Stopped;
        }
      }

      /// <summary>
      /// Visuals the identify.
      /// </summary>
      public void VisualIdentify()
      {
        try
        {
          InstrumentCommunications ic = new InstrumentCommunications();
          if (ic.VisualIdentify(IPAddress, 10))
          {
          }
        }
        catch { }
      }

      /// <summary>
      /// Stops the load.
      /// </summary>
      public void StopLoad()
      {
        // ILoaderInfo must be non-null here. Aborting the thread follows even when Stop was not
        // called.
        if (ILoaderInfo.State == LoadingState.Loading)
          ILoaderInfo.Stop();

        if (LoadingThread != null)
        {
          try
          {
            LoadingThread.Abort();
          }
          catch { }
        }
      }

      /// <summary>
      /// Starts the load.
      /// </summary>
      public void StartLoad()
      {
        // The thread name is the IP address, which tells the parallel loads apart when debugging.
        LoadingThread = new Thread(ILoaderInfo.Start);
        LoadingThread.IsBackground = true;
        LoadingThread.Name = IPAddress;
        LoadingThread.Start();
      }

      /// <summary>
      /// Gets the percent complete.
      /// </summary>
      /// <value>
      /// The percent complete.
      /// </value>
      public int PercentComplete
      {
        get
        {
          // PercentComplete is 0 until the loader first reports Loading. After that, Stopped and
          // Error count as 100 toward the overall total.
          if (IsLoading)
          {
            switch (State)
            {
              case LoadingState.NotPrepared:
              case LoadingState.Prepared:
                return 0;
              case LoadingState.Loading:
                return ILoaderInfo.PercentComplete;
              case LoadingState.Stopped:
              case LoadingState.Completed:
              case LoadingState.Error:
                return 100;
              default:
                return 0;
            }
          }
          else
          {
            return 0;
          }
        }
      }

      #region Event Support

      /// <summary>
      /// Occurs when the state changes.
      /// </summary>
      public event EventHandler StateChanged;

      /// <summary>
      /// Raises the <see cref="E:StateChanged"/> event.
      /// </summary>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      public void OnStateChanged(EventArgs e)
      {
        // _IsLoading is never set back to false, so a unit that has finished keeps counting toward
        // TotalPercentComplete at 100.
        if (State == LoadingState.Loading)
          _IsLoading = true;

        if (StateChanged != null)
          StateChanged(this, e);
      }

      /// <summary>
      /// Handles the StateChanged event of the _ILoaderInfo control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      void _ILoaderInfo_StateChanged(object sender, EventArgs e)
      {
        OnStateChanged(e);
      }

      /// <summary>
      /// Occurs when the load percent changes.
      /// </summary>
      public event EventHandler PercentChanged;

      /// <summary>
      /// Raises the <see cref="E:PercentChanged"/> event.
      /// </summary>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      public void OnPercentChanged(EventArgs e)
      {
        if (PercentChanged != null)
          PercentChanged(this, e);
      }

      /// <summary>
      /// Handles the PercentChanged event of the _ILoaderInfo control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      void _ILoaderInfo_PercentChanged(object sender, EventArgs e)
      {
        OnPercentChanged(e);
      }
      #endregion
    }
    #endregion

    #region Nested Class WDHCPInstrumentInfo
    /// <summary>
    /// Nested class for containing WDHCP instrument information.
    /// </summary>
    public class WDHCPInstrumentInfo
    {
      /// <summary>
      /// Internal variable containing instrument's IP Address
      /// </summary>
      private string _IPAddress = string.Empty;
      /// <summary>
      /// Internal variable containing instrument's Full Name
      /// </summary>
      private string _InstrumentName = string.Empty;
      /// <summary>
      /// Internal variable containing instrument's short name which identifies the instrument type.
      /// </summary>
      private string _InstrumentShortName = string.Empty;
      /// <summary>
      /// Internal variable containing instrument's ID whish is usually its IP Address.
      /// </summary>
      private string _InstrumentID = string.Empty;
      /// <summary>
      /// Internal variable containing instrument's serial number.
      /// </summary>
      private string _InstrumentSerialNumber = string.Empty;
      /// <summary>
      /// Internal variable containing the instrument's version
      /// </summary>
      private string _InstrumentVersion = string.Empty;

      /// <summary>
      /// Gets or sets the instrument's IP Address.
      /// </summary>
      public string IPAddress
      {
        get
        {
          return _IPAddress;
        }
        set
        {
          _IPAddress = value;
        }
      }

      /// <summary>
      /// Gets or sets the instrument's Full Name.
      /// </summary>
      public string InstrumentName
      {
        get
        {
          return _InstrumentName;
        }
        set
        {
          _InstrumentName = value;
        }
      }

      /// <summary>
      /// Gets or sets the instrument's short name.
      /// </summary>
      public string InstrumentShortName
      {
        get
        {
          return _InstrumentShortName;
        }
        set
        {
          _InstrumentShortName = value;
        }
      }

      /// <summary>
      /// Gets or sets the instrument's ID. On DHCP servers this is usually its IP Address.
      /// </summary>
      public string InstrumentID
      {
        get
        {
          return _InstrumentID;
        }
        set
        {
          _InstrumentID = value;
        }
      }

      /// <summary>
      /// Gets or sets the instrument's serial number.
      /// </summary>
      public string InstrumentSerialNumber
      {
        get
        {
          return _InstrumentSerialNumber;
        }
        set
        {
          _InstrumentSerialNumber = value;
        }
      }

      /// <summary>
      /// Gets or sets the instrument's version.
      /// </summary>
      public string InstrumentVersion
      {
        get
        {
          return _InstrumentVersion;
        }
        set
        {
          _InstrumentVersion = value;
        }
      }
    }
    #endregion
  }
}
