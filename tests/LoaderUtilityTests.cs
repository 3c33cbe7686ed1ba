/*
 * Tests LoaderUtility from discovery to the choice of a file. WDHCPDiscover fills the static
 * DiscoveryXml from the instrument list. DetectAndProcessInstruments turns that list into
 * LoadingInfos keyed by address and reads instrument and file headers. The version decision then
 * picks a file for each instrument and says whether it is current. VersionRuleTests calls
 * deturmineILIVersions directly on a hand-built info to check the choice rules case by case.
 */
using System.IO;
using Talrelor;
using Talrelor.DALLENOR;
using Xunit;

public class DiscoveryTests
{
    /// <summary>
    /// A loopback address on a free port, where no instrument answers.
    /// </summary>
    static string Nobody() { return "127.0.0.1:" + TestFiles.FreePort(); }

    [Fact]
    public void DiscoveryDropsFilteredTypes()
    {
        string folder = TestFiles.NewFolder();
        // UV is listed as a filtered type, so its instrument must not reach LoadingInfos.
        string config = Discovery.WriteConfig(folder, filteredTypes: "<InstrumentType>UV</InstrumentType>");
        string pump = Nobody(), uv = Nobody(), detector = Nobody();
        string list = TestFiles.WriteInstrumentList(folder, new[] { pump, "PUMP", "P1", "1.0" },
            new[] { uv, "UV", "U1", "1.0" }, new[] { detector, "ACE/HPLC", "D1", "4.2" });
        bool finished = false;
        LoaderUtility lu = new LoaderUtility();
        lu.DiscoveryFinished += (s, e) => finished = true;
        lu.ConfigFileName = config;
        LoaderUtility.WDHCPDiscover();
        // DiscoveryXml is static. Waiting until it equals this list keeps a document left over
        // from another test from being processed.
        Discovery.WaitUntil(() => LoaderUtility.DiscoveryXml == list);
        lu.DetectAndProcessInstruments();
        // Processing finishes in the background, so the test waits for DiscoveryFinished.
        Discovery.WaitUntil(() => finished);

        Assert.Equal(2, lu.LoadingInfos.Count);
        Assert.False(lu.LoadingInfos.ContainsKey(uv));
        LoaderUtility.WDHCPInstrumentInfo info = lu.LoadingInfos[detector].WDHCPInstrumentInfo;
        // InstrumentID joins the short name and the serial with a hyphen: ACE/HPLC and D1 give
        // ACE/HPLC-D1.
        Assert.Equal(new[] { detector, "ACE/HPLC unit", "ACE/HPLC", "ACE/HPLC-D1", "D1", "4.2" },
            new[] { info.IPAddress, info.InstrumentName, info.InstrumentShortName, info.InstrumentID, info.InstrumentSerialNumber, info.InstrumentVersion });
        Assert.Equal("P1", lu.LoadingInfos[pump].WDHCPInstrumentInfo.InstrumentSerialNumber);
    }

    [Fact]
    public void DiscoveryGoesOnWithAConfigurationThatDoesNotExistOrIsNotSet()
    {
        string folder = TestFiles.NewFolder();
        string pump = Nobody();
        string list = TestFiles.WriteInstrumentList(folder, new[] { pump, "PUMP", "P1", "1.0" });
        // Covers a configuration path that does not exist and one never set; discovery and header
        // reading finish in both cases.
        foreach (string config in new[] { Path.Combine(folder, "no-such-config.xml"), null })
        {
            bool discovered = false, headers = false;
            LoaderUtility lu = new LoaderUtility();
            lu.DiscoveryFinished += (s, e) => discovered = true;
            lu.RetrieveInstrumentFlashHeadersFinished += (s, e) => headers = true;
            if (config != null)
                lu.ConfigFileName = config;
            LoaderUtility.WDHCPDiscover();
            Discovery.WaitUntil(() => LoaderUtility.DiscoveryXml == list);
            lu.DetectAndProcessInstruments();
            Discovery.WaitUntil(() => discovered && headers);

            // The pump is kept even though nobody answers at its address.
            Assert.True(lu.LoadingInfos.ContainsKey(pump));
        }
    }

    [Fact]
    public void FilesOfTheFolderAndItsSubfoldersAreRead()
    {
        string folder = TestFiles.NewFolder();
        string top = TestFiles.WriteSft(Path.Combine(folder, "fw", "top.sft"), "Pump", "1.0", 0x1203, 5);
        string sub = TestFiles.WriteSft(Path.Combine(folder, "fw", "sub", "deep.sft"), "Pump", "2.0", 0x1203, 5);
        // Not an .sft file, so it is not read as firmware.
        File.WriteAllText(Path.Combine(folder, "fw", "notes.txt"), "not firmware");
        string list = TestFiles.WriteInstrumentList(folder);

        LoaderUtility lu = Discovery.Run(Discovery.WriteConfig(folder), Path.Combine(folder, "fw"), list);

        // Files from the folder and from its subfolder are both read, keyed by full path.
        Assert.Equal(2, lu.FileFlashHeaders.Count);
        Assert.Equal("1.0", lu.FileFlashHeaders[top].Version);
        Assert.Equal("2.0", lu.FileFlashHeaders[sub].Version);
    }

    [Fact]
    public void LiveInstrumentsGetHeadersAndLoadersAndTheNewestFittingFile()
    {
        string folder = TestFiles.NewFolder();
        string fw = Path.Combine(folder, "fw");
        string newest = TestFiles.WriteSft(Path.Combine(fw, "pump2.sft"), "Pump", "2.0", 0x1203, 5);
        TestFiles.WriteSft(Path.Combine(fw, "pump1.sft"), "Pump", "1.5", 0x1203, 5);
        // A higher CPUID (0x04 against 0x03) and another ProductID (6 against 5) rule out these
        // two 3.0 files. That leaves 2.0 as the newest file that fits the pump running 1.0.
        TestFiles.WriteSft(Path.Combine(fw, "pump3-cpu4.sft"), "Pump", "3.0", 0x1204, 5);
        TestFiles.WriteSft(Path.Combine(fw, "pump3-product6.sft"), "Pump", "3.0", 0x1203, 6);
        string detectorFile = TestFiles.WriteSft(Path.Combine(fw, "det.sft"), "Detector", "4.2", 0x2101, 7);
        string pumpRuns = TestFiles.WriteSft(Path.Combine(folder, "pump-runs.sft"), "Pump", "1.0", 0x1203, 5);
        using (Instrument pump = new Instrument(pumpRuns, "P1"))
        using (Instrument detector = new Instrument(detectorFile, "D1"))
        {
            string nobody = Nobody();
            string list = TestFiles.WriteInstrumentList(folder, new[] { pump.Address, "PUMP", "P1", "1.0" },
                new[] { detector.Address, "DET", "D1", "4.2" }, new[] { nobody, "PUMP", "P2", "1.0" });
            LoaderUtility lu = Discovery.Run(Discovery.WriteConfig(folder), fw, list);

            // Instruments that answer get their header read, and with no LoaderType configured the
            // loader is an ElleRel.
            Assert.Equal("1.0", lu.LoadingInfos[pump.Address].InstrumentFlashHeader.Version);
            Assert.Equal("D1", lu.LoadingInfos[detector.Address].InstrumentFlashHeader.SerialNumber);
            Assert.IsType<ElleRel>(lu.LoadingInfos[pump.Address].ILoaderInfo);
            // The address with no listener gets no header, and later no file.
            Assert.Null(lu.LoadingInfos[nobody].InstrumentFlashHeader);

            Discovery.DeturmineVersions(lu);

            Assert.Equal(newest, lu.LoadingInfos[pump.Address].SelectedFilePath);
            Assert.False(lu.LoadingInfos[pump.Address].IsCurrent);
            Assert.Equal(detectorFile, lu.LoadingInfos[detector.Address].SelectedFilePath);
            // The detector runs exactly the 4.2 file in fw, so it is current.
            Assert.True(lu.LoadingInfos[detector.Address].IsCurrent);
            Assert.False(lu.LoadingInfos[nobody].IsFilePathSelected);
        }
    }

    [Fact]
    public void ACustomLoaderFromTheConfigurationGetsItsDefaultFile()
    {
        string folder = TestFiles.NewFolder();
        string fw = Path.Combine(folder, "fw");
        string pinned = TestFiles.WriteSft(Path.Combine(fw, "pinned.sft"), "Pump", "2.0", 0x1203, 5);
        // The first fragment gives settings per instrument type, the second the loader types.
        // ACE_HPLC is the element for the type ACE/HPLC, as the LoaderType asserted below shows.
        string config = Discovery.WriteConfig(folder,
            "<ACE_HPLC><LoaderType>Custom</LoaderType><DefaultFileName>pinned.sft</DefaultFileName></ACE_HPLC>"
                + "<BARE><LoaderType>Custom</LoaderType></BARE><LOST><LoaderType>Gone</LoaderType><DefaultFileName>pinned.sft</DefaultFileName></LOST>",
            "<Custom><LoaderModule>" + typeof(ElleRel).Assembly.Location + "</LoaderModule><Class>Talrelor.DALLENOR.ElleRel</Class></Custom>"
                + "<Gone><LoaderModule>" + Path.Combine(folder, "Gone.dll") + "</LoaderModule><Class>Gone.Loader</Class></Gone>");
        using (Instrument instrument = new Instrument(TestFiles.WriteSft(Path.Combine(folder, "runs.sft"), "Pump", "1.0", 0x1203, 5), "C1"))
        {
            // A type without a default file, and a loader type whose module is missing.
            string bare = Nobody(), lost = Nobody();
            string list = TestFiles.WriteInstrumentList(folder, new[] { bare, "BARE", "B1", "1.0" },
                new[] { lost, "LOST", "L1", "1.0" }, new[] { instrument.Address, "ACE/HPLC", "C1", "1.0" });
            LoaderUtility lu = Discovery.Run(config, fw, list);
            LoaderUtility.InstrumentLoadingInfo info = lu.LoadingInfos[instrument.Address];

            Assert.Equal("Custom", info.LoaderType);
            Assert.Equal(pinned, info.SelectedFilePath);
            // The instrument answers, yet no flash header is read for it under the Custom loader
            // type.
            Assert.Null(info.InstrumentFlashHeader);
            // BARE has no DefaultFileName, so no file is chosen, but its loader still gets the
            // address.
            Assert.False(lu.LoadingInfos[bare].IsFilePathSelected);
            Assert.Equal(bare, lu.LoadingInfos[bare].ILoaderInfo.IPAddress);
            // Gone's module file does not exist, so LOST gets no loader.
            Assert.Null(lu.LoadingInfos[lost].ILoaderInfo);

            Discovery.DeturmineVersions(lu);

            Assert.False(info.IsCurrent);
            // With no header read, the instrument is not current and is marked for update.
            Assert.True(info.IsMarkedForUpdate);
        }
    }
}

public class VersionRuleTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test writes into its own folder.
    /// </summary>
    readonly string folder = TestFiles.NewFolder();

    /// <summary>
    /// Builds a LoaderUtility whose candidates are only the given files, under the given config
    /// fragment. It gives an info the running header and the short name PUMP, then runs the version
    /// decision on that info.
    /// </summary>
    LoaderUtility.InstrumentLoadingInfo Decide(FlashHeader runs, string defaults, params string[] files)
    {
        LoaderUtility lu = new LoaderUtility();
        lu.ConfigFileName = Discovery.WriteConfig(folder, defaults);
        lu.FirmwareSearchPath = folder;
        foreach (string file in files)
            lu.FileFlashHeaders.Add(file, FlashHeader.Create(file));
        LoaderUtility.InstrumentLoadingInfo info = new LoaderUtility.InstrumentLoadingInfo();
        info.WDHCPInstrumentInfo.InstrumentShortName = "PUMP";
        info.InstrumentFlashHeader = runs;
        lu.deturmineILIVersions(info);
        return info;
    }

    FlashHeader Runs(string name, string version, uint productID, uint prodIDExt, bool application = true)
    {
        // The running file goes under runs with check field 0x77, outside the candidate list.
        return FlashHeader.Create(TestFiles.WriteSft(Path.Combine(folder, "runs", name + version + ".sft"), name, version, productID, prodIDExt, 0x77, application));
    }

    string File(string name, string version, uint productID, uint prodIDExt, uint check = 0x1234ABCD)
    {
        // The file name joins every field, so each combination of fields gets its own path.
        return TestFiles.WriteSft(Path.Combine(folder, string.Join("-", name, version, productID, prodIDExt, check) + ".sft"), name, version, productID, prodIDExt, check);
    }

    [Fact]
    public void VersionChoiceRules()
    {
        // An old instrument (prodIDExt byte 1 equal to its personality) matches on ProdName.
        string pump = File("Pump", "2.0", 0x1203, 0x1209);
        // The second byte of 0x1205, 0x12, equals the personality of 0x1203. So the 2.0 file with
        // prodIDExt 0x1209 still fits by name, while Other 3.0 does not, though it is newer.
        LoaderUtility.InstrumentLoadingInfo old = Decide(Runs("Pump", "1.0", 0x1203, 0x1205), "", pump, File("Other", "3.0", 0x1203, 0x1209));
        Assert.Equal(pump, old.SelectedFilePath);
        Assert.False(old.IsCurrent);

        // A boot loader is never current, even on the file it runs.
        string same = File("Pump", "1.0", 0x1203, 5, 0x77);
        LoaderUtility.InstrumentLoadingInfo boot = Decide(Runs("Pump", "1.0", 0x1203, 5, false), "", same);
        Assert.Equal(same, boot.SelectedFilePath);
        Assert.False(boot.IsCurrent);
        // The same file with the application flag set is current, since it is the file the
        // instrument runs.
        Assert.True(Decide(Runs("Pump", "1.0", 0x1203, 5), "", same).IsCurrent);

        // A DefaultFileName in the configuration wins over the folder's newer files.
        string pinned = File("Pump", "1.5", 0x1203, 5);
        LoaderUtility.InstrumentLoadingInfo configured = Decide(Runs("Pump", "1.0", 0x1203, 5),
            "<PUMP><DefaultFileName>" + Path.GetFileName(pinned) + "</DefaultFileName></PUMP>", pinned, File("Pump", "9.0", 0x1203, 5));
        Assert.Equal(pinned, configured.SelectedFilePath);

        // Two files tie on version with other check fields; a newer third replaces both.
        string newest = File("Pump", "2.0", 0x1203, 5);
        LoaderUtility.InstrumentLoadingInfo three = Decide(Runs("Pump", "1.0", 0x1203, 5), "",
            File("Pump", "1.0", 0x1203, 5, 1), File("Pump", "1.0", 0x1203, 5, 2), newest);
        // The info's FileFlashHeaders keeps only the newest candidates: both 1.0 files are dropped
        // once 2.0 is seen.
        Assert.Equal(new[] { newest }, three.FileFlashHeaders.Keys);
        Assert.Equal(newest, three.SelectedFilePath);
        Assert.False(three.IsCurrent);
    }

    [Fact]
    public void SelectFilePathChecksTheIDs()
    {
        LoaderUtility.InstrumentLoadingInfo info = new LoaderUtility.InstrumentLoadingInfo();
        info.InstrumentFlashHeader = Runs("Pump", "1.0", 0x1203, 5);
        info.ILoaderInfo = new ElleRel();
        string fits = File("Pump", "2.0", 0x1202, 5);
        // A lower CPUID (0x02 under the running 0x03) still fits.
        Assert.True(info.SelectFilePath(fits, true));

        // Another personality, another product, a higher CPUID: each leaves the loader on the selected file.
        foreach (string rejected in new[] { File("Pump", "2.0", 0x1303, 5), File("Pump", "2.0", 0x1203, 6), File("Pump", "2.0", 0x1204, 5) })
        {
            // Each refused file returns false and leaves the loader's FilePath, and
            // SelectedFilePath, on the last accepted file.
            Assert.False(info.SelectFilePath(rejected, true));
            Assert.Equal(fits, info.ILoaderInfo.FilePath);
        }
        Assert.Equal(fits, info.SelectedFilePath);
    }
}
