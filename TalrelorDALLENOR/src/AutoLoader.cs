/*
 * Runs an unattended console pass over networked instruments: discovery, reading flash headers
 * from firmware files and from instruments, comparing versions, then loading firmware. The program
 * ends by handing the same LoaderUtility to a window. Each LoaderUtility stage reports completion
 * through an event. Main turns each event into a ManualResetEvent and blocks on it before starting
 * the next stage, so the calls must stay in this order. Instruments whose selected file is not
 * current are marked for update before LoadFirmwares is called.
 */
namespace Talrelor.DALLENOR
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The auto loader: scans for instruments, decides which need new firmware, loads it, then
    /// shows the header information window.
    /// Usage: TalrelorDALLENOR.exe [CONFIG [FIRMWAREFOLDER]]
    /// </summary>
    public static class AutoLoader
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the window shown at the end.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Resources.Initialize(typeof(AutoLoader).Assembly);

            LoaderUtility loaderUtility = new LoaderUtility();
            ManualResetEvent filesRead = new ManualResetEvent(false);
            ManualResetEvent instrumentsRead = new ManualResetEvent(false);
            ManualResetEvent versionsDeturmined = new ManualResetEvent(false);
            // Handlers are attached before any stage starts, so a finish event raised quickly is
            // not lost; a set ManualResetEvent stays set, so a later WaitOne still returns.
            loaderUtility.RetrieveFileFlashHeadersFinished += delegate { filesRead.Set(); };
            loaderUtility.RetrieveInstrumentFlashHeadersFinished += delegate { instrumentsRead.Set(); };
            loaderUtility.DeturmineVersionsFinished += delegate { versionsDeturmined.Set(); };
            // With no arguments, LoaderConfig.xml beside the executable is used; the firmware
            // search path changes only when a second argument is given.
            loaderUtility.ConfigFileName = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderConfig.xml");
            if (args.Length > 1)
                loaderUtility.FirmwareSearchPath = args[1];

            Console.WriteLine(AutoLoaderResource.Info_Scanning);
            LoaderUtility.WDHCPDiscover();
            loaderUtility.DetectAndProcessInstruments();
            // Both header reads must finish before versions are compared; waiting on each means
            // their finishing order does not matter.
            filesRead.WaitOne();
            instrumentsRead.WaitOne();

            Console.WriteLine(AutoLoaderResource.Info_Analyzing);
            loaderUtility.DeturmineVersions();
            versionsDeturmined.WaitOne();

            foreach (LoaderUtility.InstrumentLoadingInfo info in loaderUtility.LoadingInfos.Values)
            {
                string status;
                // With no file selected, communication failure is reported only for an ElleRel
                // instrument whose header could not be read; any other case is reported as not
                // found.
                if (!info.IsFilePathSelected)
                    status = info.InstrumentFlashHeader == null && info.LoaderType == "ElleRel" ? AutoLoaderResource.Status_CommunicationFailure : AutoLoaderResource.Status_NOTFOUND;
                else if (info.IsCurrent)
                    status = AutoLoaderResource.Status_Current;
                else
                {
                    status = AutoLoaderResource.Status_UpdateRequired;
                    info.IsMarkedForUpdate = true;
                }
                // Without a flash header, the version reported by discovery is shown instead.
                string installed = info.InstrumentFlashHeader != null ? info.InstrumentFlashHeader.Version : info.WDHCPInstrumentInfo.InstrumentVersion;
                Console.WriteLine("{0}  {1}  {2}  {3}  {4}", info.IPAddress, info.WDHCPInstrumentInfo.InstrumentShortName, installed, info.SelectedFilePath, status);

                info.StateChanged += delegate { Console.WriteLine("{0}  {1}", info.IPAddress, StateText(info.State)); };
            }

            Console.WriteLine(AutoLoaderResource.Info_FirmwareLoading);
            loaderUtility.LoadFirmwares();
            foreach (LoaderUtility.InstrumentLoadingInfo info in loaderUtility.LoadingInfos.Values)
            {
                // Join(1000) returns false while the thread still runs, so progress prints about
                // once a second; instruments without a loading thread are skipped.
                while (info.LoadingThread != null && !info.LoadingThread.Join(1000))
                    Console.WriteLine("{0}%", loaderUtility.TotalPercentComplete);
            }
            Console.WriteLine(AutoLoaderResource.Info_LoadingComplete);

            Application.Run(new HeaderInformationForm(loaderUtility));
        }

        /// <summary>
        /// Four states map to resource text; any other state prints its enum name.
        /// </summary>
        private static string StateText(LoadingState state)
        {
            switch (state)
            {
                case LoadingState.Loading:
                    return AutoLoaderResource.Status_LoadStarting;
                case LoadingState.Completed:
                    return AutoLoaderResource.Status_LoadComplete;
                case LoadingState.CyclePower:
                    return AutoLoaderResource.Status_CyclePower;
                case LoadingState.Error:
                    return AutoLoaderResource.Status_Error;
                default:
                    return state.ToString();
            }
        }
    }
}
