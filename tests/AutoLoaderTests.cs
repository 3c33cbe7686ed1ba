/*
 * Runs the built auto loader as its own mono process against two instruments started by the
 * Instrument class, and checks both its printed table and the firmware each instrument reports
 * afterwards. The process gets the loader configuration and the firmware folder as arguments. A
 * second test checks that DallenorResources reads its strings from the assembly's embedded
 * resources once SetCulture has run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text;
using Talrelor;
using Talrelor.DALLENOR;
using Xunit;

public class AutoLoaderTests
{
    [Fact]
    public void TheAutoLoaderUpdatesTheInstrumentThatRunsOlderFirmware()
    {
        string folder = TestFiles.NewFolder();
        string fw = Path.Combine(folder, "fw");
        // The pump runs a 1.0 file kept outside fw, while fw holds 2.0 with the same IDs, so only
        // the pump needs an update; the detector runs the very file found in fw.
        string pumpFile = TestFiles.WriteSft(Path.Combine(fw, "pump2.sft"), "Pump", "2.0", 0x1203, 5);
        string detectorFile = TestFiles.WriteSft(Path.Combine(fw, "det.sft"), "Detector", "4.2", 0x2101, 7);
        using (Instrument pump = new Instrument(TestFiles.WriteSft(Path.Combine(folder, "pump1.sft"), "Pump", "1.0", 0x1203, 5), "P1"))
        using (Instrument detector = new Instrument(detectorFile, "D1"))
        {
            // Each entry gives address, type short name, serial and version, as the instrument
            // list reports them.
            TestFiles.WriteInstrumentList(folder, new[] { pump.Address, "PUMP", "P1", "1.0" }, new[] { detector.Address, "DET", "D1", "4.2" });
            ProcessStartInfo start = new ProcessStartInfo("mono",
                string.Format("\"{0}\" \"{1}\" \"{2}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TalrelorDALLENOR.exe"),
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoaderConfig.xml"), fw));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Puts TestFiles.StandInsFolder before the inherited PATH, so programs looked up by
            // name are searched for there first.
            start.EnvironmentVariables["PATH"] = TestFiles.StandInsFolder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            StringBuilder output = new StringBuilder();
            using (Process autoLoader = Process.Start(start))
            using (new System.Threading.Timer(delegate { autoLoader.Kill(); }, null, 120000, -1))
            {
                try
                {
                    string line;
                    while ((line = autoLoader.StandardOutput.ReadLine()) != null && line != "Loading complete.")
                        output.AppendLine(line);
                    Assert.Equal("Loading complete.", line);
                }
                finally
                {
                    // Reading stops at the final line and the process is never waited for, so it
                    // is killed on success as well.
                    autoLoader.Kill();
                }
            }

            string text = output.ToString();
            // Each row joins address, type, running version, chosen file and verdict with two
            // spaces.
            Assert.Contains(pump.Address + "  PUMP  1.0  " + pumpFile + "  Update required", text);
            Assert.Contains(detector.Address + "  DET  4.2  " + detectorFile + "  Current", text);
            Assert.Contains(pump.Address + "  Load complete", text);
            Assert.DoesNotContain(detector.Address + "  Load", text);
            InstrumentCommunications ic = new InstrumentCommunications();
            Assert.Equal("2.0", ic.GetFlashHeader(pump.Address).Version);
            Assert.Equal("4.2", ic.GetFlashHeader(detector.Address).Version);
            // The detector received no boot finish command, so no load was finished on it.
            Assert.DoesNotContain("BOOT_FINISH", detector.Output);
        }
    }

    [Fact]
    public void StringsComeFromTheEmbeddedResourcesInTheInstallLanguage()
    {
        ResourceManager rm = new ResourceManager("Talrelor.DALLENOR.AutoLoaderResource", typeof(HeaderInformationForm).Assembly);
        // SetCulture runs before the asserts because they read the thread's UI culture and the
        // language it sets.
        DallenorResources.SetCulture();

        Assert.Equal("en", System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
        Assert.Equal(DallenorResources.LocalLanguage.English, DallenorResources.Language);
        Assert.Equal("Open SFT File", DallenorResources.GetString("Dialog_Open_Caption", rm));
        Assert.Equal("Missing: <not found>", DallenorResources.GetString("Missing", rm));
    }
}
