/*
 * Loads firmware through LoaderUtility onto one of two instruments and checks the result. It then
 * starts a second load and stops it midway. It also checks the visual identify helper and the MAC
 * address lookup through arp.
 */
using System;
using System.IO;
using Talrelor;
using Talrelor.DALLENOR;
using Xunit;

public class LoadingTests
{
    [Fact]
    public void MarkedInstrumentsAreLoadedAndALoadCanBeStopped()
    {
        string folder = TestFiles.NewFolder();
        string fw = Path.Combine(folder, "fw");
        string file = TestFiles.WriteSft(Path.Combine(fw, "pump2.sft"), "Pump", "2.0", 0x1203, 5, imageBytes: 3000);
        string runs = TestFiles.WriteSft(Path.Combine(folder, "pump1.sft"), "Pump", "1.0", 0x1203, 5);
        // Both instruments run the same 1.0 file and differ only by serial.
        using (Instrument first = new Instrument(runs, "P1"))
        using (Instrument second = new Instrument(runs, "P2"))
        {
            string list = TestFiles.WriteInstrumentList(folder, new[] { first.Address, "PUMP", "P1", "1.0" },
                new[] { second.Address, "PUMP", "P2", "1.0" });
            LoaderUtility lu = Discovery.Run(Discovery.WriteConfig(folder), fw, list);
            Discovery.DeturmineVersions(lu);
            LoaderUtility.InstrumentLoadingInfo marked = lu.LoadingInfos[first.Address];
            LoaderUtility.InstrumentLoadingInfo other = lu.LoadingInfos[second.Address];
            Assert.Equal(file, marked.SelectedFilePath);
            marked.IsMarkedForUpdate = true;

            // The load runs in the background, so the test polls the state with a longer limit.
            lu.LoadFirmwares();
            Discovery.WaitUntil(() => marked.State == LoadingState.Completed, 60);

            Assert.Equal(100, lu.TotalPercentComplete);
            InstrumentCommunications ic = new InstrumentCommunications();
            Assert.Equal("2.0", ic.GetFlashHeader(first.Address).Version);
            // The serial survives the load, although the new file's header carries its own.
            Assert.Equal("P1", ic.GetFlashHeader(first.Address).SerialNumber);
            Assert.Equal("1.0", ic.GetFlashHeader(second.Address).Version);
            // An instrument that was not marked is neither prepared nor loaded.
            Assert.Equal(LoadingState.NotPrepared, other.State);

            other.IsMarkedForUpdate = true;
            lu.LoadFirmwares();
            Discovery.WaitUntil(() => other.State == LoadingState.Loading);
            other.StopLoad();
            Discovery.WaitUntil(() => other.State == LoadingState.Error);
            // StopLoad during Loading ends in Error, with ErrorType Abort.
            Assert.Equal(LoaderErrorType.Abort, ((ElleRel)other.ILoaderInfo).ErrorType);
        }
    }

    [Fact]
    public void VisualIdentifyReachesTheInstrument()
    {
        string runs = TestFiles.WriteSft(Path.Combine(TestFiles.NewFolder(), "pump1.sft"), "Pump", "1.0", 0x1203, 5);
        using (Instrument instrument = new Instrument(runs, "P1"))
        {
            LoaderUtility.InstrumentLoadingInfo info = new LoaderUtility.InstrumentLoadingInfo();
            info.WDHCPInstrumentInfo.IPAddress = instrument.Address;
            // Only the address in WDHCPInstrumentInfo is set. VisualIdentify returns before the
            // instrument reacts, hence WaitFor.
            info.VisualIdentify();
            instrument.WaitFor("blinks");
            // Without a duration, the instrument is told to blink for 10 s.
            Assert.Contains("VISUAL_IDENTIFY_ON: blinks for 10 s", instrument.Output);
        }
    }

    [Fact]
    public void GetMACAddressReadsArp()
    {
        string folder = TestFiles.NewFolder();
        string arp = Path.Combine(folder, "arp.exe");
        // A shell script named arp.exe echoes its second argument and a MAC, laid out as a line of
        // an arp table.
        File.WriteAllText(arp, "#!/bin/sh\necho \"  $2           00-1a-2b-3c-4d-5e     dynamic\"\n");
        // chmod +x lets the script run.
        System.Diagnostics.Process.Start("chmod", "+x " + arp).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // Putting the folder first makes this script the arp that GetMACAddress starts; PATH is
        // restored in finally for later tests.
        Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        try
        {
            Assert.Equal("00-1a-2b-3c-4d-5e", LoaderUtility.GetMACAddress("10.1.2.3"));
            // Text that is not an address yields an empty string, although the script would print
            // a line for it too.
            Assert.Equal(string.Empty, LoaderUtility.GetMACAddress("not-an-address"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
