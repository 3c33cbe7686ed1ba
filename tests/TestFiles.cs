using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Firmware files, instrument lists and instrument stand-ins for the tests.
/// </summary>
static class TestFiles
{
    public static string NewFolder()
    {
        // The "N" format gives 32 hex digits without hyphens, so each call yields a distinct
        // folder name.
        string path = Path.Combine(Path.GetTempPath(), "talrelor-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Writes a firmware file: the fixed 284-byte header, then imageBytes bytes of image.
    /// </summary>
    public static string WriteSft(string path, string name, string version, uint productID, uint prodIDExt,
        uint imgCheck = 0x1234ABCD, bool application = true, int imageBytes = 600)
    {
        // The name, version and serial fields each get 84 bytes before the next field starts, and
        // the array starts zeroed, so shorter strings end up zero-padded.
        byte[] bytes = new byte[284 + imageBytes];
        // BitConverter writes in the machine's byte order, which is little-endian on the usual
        // platforms.
        BitConverter.GetBytes(imgCheck).CopyTo(bytes, 0);
        BitConverter.GetBytes(0xF00DU).CopyTo(bytes, 4);
        Encoding.ASCII.GetBytes(name).CopyTo(bytes, 8);
        Encoding.ASCII.GetBytes(version).CopyTo(bytes, 92);
        Encoding.ASCII.GetBytes("FILE-SN").CopyTo(bytes, 176);
        BitConverter.GetBytes(productID).CopyTo(bytes, 260);
        BitConverter.GetBytes(prodIDExt).CopyTo(bytes, 264);
        BitConverter.GetBytes(0x1000U).CopyTo(bytes, 268);
        BitConverter.GetBytes(0x8000U).CopyTo(bytes, 272);
        BitConverter.GetBytes(0x1004U).CopyTo(bytes, 276);
        // Bytes 281 to 283 stay zero.
        bytes[280] = (byte)(application ? 1 : 0);
        // Each image byte holds the low 8 bits of its file offset, so the content is
        // deterministic; byte 284 holds 28.
        for (int i = 284; i < bytes.Length; ++i)
            bytes[i] = (byte)i;
        // Creates the parent folder so that path can point into a folder that does not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
        return path;
    }

    public static int FreePort()
    {
        // Port 0 makes the OS pick an unused port, which is read back before the listener releases
        // it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Writes the instrument list that the WDHCPServerSvcLib stand-in returns and points
    /// WDHCP_INSTRUMENTS at it. Each entry: address, short name, serial number, version.
    /// </summary>
    public static string WriteInstrumentList(string folder, params string[][] instruments)
    {
        StringBuilder xml = new StringBuilder("<?xml version='1.0'?><Instruments>");
        foreach (string[] i in instruments)
            xml.AppendFormat("<Instrument><Address>{0}</Address><Name>{1} unit</Name><ShortName>{1}</ShortName><ID>{1}-{2}</ID><SerialNumber>{2}</SerialNumber><Version>{3}</Version></Instrument>",
                i[0], i[1], i[2], i[3]);
        xml.Append("</Instruments>");
        string path = Path.Combine(folder, "instruments.xml");
        File.WriteAllText(path, xml.ToString());
        Environment.SetEnvironmentVariable("WDHCP_INSTRUMENTS", path);
        return xml.ToString();
    }

    public static string StandInsFolder
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the base directory until a parent contains a "stubs" folder.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs");
        }
    }
}

/// <summary>
/// One instrument stand-in (stubs/instrument.py) on a free loopback port, with the lines it prints.
/// </summary>
sealed class Instrument : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();
    public readonly string Address;

    public Instrument(string sftFile, string serial, int powerCycleSeconds = 0)
    {
        Address = "127.0.0.1:" + TestFiles.FreePort();
        // The script receives the port, firmware file, serial and power-cycle seconds in that
        // order.
        ProcessStartInfo start = new ProcessStartInfo("python3",
            string.Format("\"{0}\" {1} \"{2}\" {3} {4}", Path.Combine(TestFiles.StandInsFolder, "instrument.py"), Address.Split(':')[1], sftFile, serial, powerCycleSeconds));
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        process = Process.Start(start);
        // The handler runs on other threads, so access to lines is locked. A null Data marks the
        // end of the stream and is skipped.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        // Output is held in the pipe until reading begins, so lines printed before this call are
        // not lost.
        process.BeginOutputReadLine();
        WaitFor("instrument ");
    }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }

    public void WaitFor(string text, int seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // Output joins every captured line again on each poll.
        while (!Output.Contains(text) && DateTime.Now < end)
            Thread.Sleep(50);
    }

    public void Dispose()
    {
        // Kill throws if the process has already exited, and that exception is swallowed.
        try { process.Kill(); } catch { }
    }
}

/// <summary>
/// Runs LoaderUtility's discovery and version decision the way the program does.
/// </summary>
static class Discovery
{
    public static string WriteConfig(string folder, string instruments = "", string loaders = "", string filteredTypes = "")
    {
        string path = Path.Combine(folder, "config-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(path, string.Format("<?xml version='1.0'?><LoaderConfiguration><Instruments>{0}</Instruments><Loaders>{1}</Loaders><FilteredTypes>{2}</FilteredTypes></LoaderConfiguration>",
            instruments, loaders, filteredTypes));
        return path;
    }

    public static void WaitUntil(Func<bool> condition, int seconds = 30)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            // Unlike Instrument.WaitFor, this throws when time runs out, which fails the test.
            if (DateTime.Now > end)
                throw new TimeoutException();
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// WDHCPDiscover, then DetectAndProcessInstruments, until both header retrievals finished.
    /// </summary>
    public static Talrelor.DALLENOR.LoaderUtility Run(string config, string firmwareFolder, string instrumentList)
    {
        Talrelor.DALLENOR.LoaderUtility lu = new Talrelor.DALLENOR.LoaderUtility();
        lu.ConfigFileName = config;
        lu.FirmwareSearchPath = firmwareFolder;
        Talrelor.DALLENOR.LoaderUtility.WDHCPDiscover();
        // The last discovery result is static: wait for this one's.
        WaitUntil(() => Talrelor.DALLENOR.LoaderUtility.DiscoveryXml == instrumentList);
        bool files = false, instruments = false;
        // Handlers are attached before DetectAndProcessInstruments so that events raised during
        // the call are still caught.
        lu.RetrieveFileFlashHeadersFinished += (s, e) => files = true;
        lu.RetrieveInstrumentFlashHeadersFinished += (s, e) => instruments = true;
        lu.DetectAndProcessInstruments();
        WaitUntil(() => files && instruments);
        return lu;
    }

    public static void DeturmineVersions(Talrelor.DALLENOR.LoaderUtility lu)
    {
        bool finished = false;
        // The handler is attached before the call for the same reason as in Run, then the method
        // polls for the flag.
        lu.DeturmineVersionsFinished += (s, e) => finished = true;
        lu.DeturmineVersions();
        WaitUntil(() => finished);
    }
}
