/*
 * Drives the header window and the file finder. The window is filled from a LoaderUtility built by
 * hand. It shows the instrument's own header next to the header of the file selected in its list.
 * FindFiles is run over a small folder tree.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talrelor;
using Talrelor.DALLENOR;
using Xunit;

public class HeaderWindowTests
{
    [Fact]
    public void TheWindowShowsTheInstrumentAndTheSelectedFile()
    {
        string folder = TestFiles.NewFolder();
        string first = TestFiles.WriteSft(Path.Combine(folder, "a.sft"), "Pump", "2.0", 0x1203, 5);
        string second = TestFiles.WriteSft(Path.Combine(folder, "b.sft"), "Detector", "4.2", 0x2101, 7);
        LoaderUtility lu = new LoaderUtility();
        LoaderUtility.InstrumentLoadingInfo info = new LoaderUtility.InstrumentLoadingInfo();
        // The address string is also the key of this info in LoadingInfos.
        info.WDHCPInstrumentInfo.IPAddress = "127.0.0.1:1";
        info.WDHCPInstrumentInfo.InstrumentID = "PUMP-P1";
        info.WDHCPInstrumentInfo.InstrumentVersion = "1.0";
        info.InstrumentFlashHeader = FlashHeader.Create(TestFiles.WriteSft(Path.Combine(folder, "runs", "p.sft"), "Pump", "1.0", 0x1203, 5));
        lu.LoadingInfos.Add("127.0.0.1:1", info);
        LoaderUtility.InstrumentLoadingInfo silent = new LoaderUtility.InstrumentLoadingInfo();
        silent.WDHCPInstrumentInfo.IPAddress = "127.0.0.1:2";
        lu.LoadingInfos.Add("127.0.0.1:2", silent);
        lu.FileFlashHeaders.Add(first, FlashHeader.Create(first));
        lu.FileFlashHeaders.Add(second, FlashHeader.Create(second));

        using (HeaderInformationForm form = new HeaderInformationForm(lu))
        {
            // Show creates the controls, so that Find and the selection handlers work.
            form.Show();
            ListView instruments = (ListView)form.Controls.Find("lv_Instruments", true).Single();
            // The columns are ID, address, an empty third column and version.
            Assert.Equal(new[] { "PUMP-P1", "127.0.0.1:1", "", "1.0" },
                instruments.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            // Labels without a suffix show the instrument's header. Labels ending in 2 show the
            // file selected in lb_SFTFiles, which starts on the first file.
            Assert.Equal("1.0", Label(form, "lbl_VersionValue"));
            Assert.Equal("2.0", Label(form, "lbl_VersionValue2"));
            // The file's value 5 is shown as eight hex digits with a 0x prefix.
            Assert.Equal("0x00000005", Label(form, "lbl_productIDValue2"));

            ((ListBox)form.Controls.Find("lb_SFTFiles", true).Single()).SelectedItem = second;

            // Selecting the second file changes only the file side; the instrument side still
            // shows Pump.
            Assert.Equal("Detector", Label(form, "lbl_ProdNameValue2"));
            Assert.Equal("7", Label(form, "lbl_ProdIDValue2"));
            Assert.Equal("Pump", Label(form, "lbl_ProdNameValue"));

            // An instrument that did not answer shows an empty header.
            instruments.Items[1].Selected = true;
            Assert.Equal("", Label(form, "lbl_ProdNameValue"));
        }
    }

    /// <summary>
    /// Searches nested controls too; Single fails the test unless exactly one control has the name.
    /// </summary>
    static string Label(Form form, string name)
    {
        return form.Controls.Find(name, true).Single().Text;
    }
}

public class FileFindTests
{
    [Fact]
    public void EachMatchingFileOfTheTreeComesOnce()
    {
        string root = TestFiles.NewFolder();
        Directory.CreateDirectory(Path.Combine(root, "a", "b"));
        foreach (string file in new[] { "r.sft", "r.txt", Path.Combine("a", "y.sft"), Path.Combine("a", "b", "z.sft") })
            File.WriteAllText(Path.Combine(root, file), "");

        // Only .sft files match, at every depth of the tree, and each is listed once; FindFiles
        // returns full paths, hence GetFileName.
        Assert.Equal(new[] { "r.sft", "y.sft", "z.sft" },
            new FileFind().FindFiles(root, "*.sft").Cast<string>().Select(Path.GetFileName).OrderBy(n => n));
        // A root ending in a separator, with an exact file name as the pattern, still gives the
        // one full path.
        Assert.Equal(new[] { Path.Combine(root, "a", "y.sft") },
            new FileFind().FindFiles(Path.Combine(root, "a") + Path.DirectorySeparatorChar, "y.sft").Cast<string>());
    }
}
