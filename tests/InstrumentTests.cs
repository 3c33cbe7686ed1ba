/*
 * Talks to instruments started by the Instrument class, through InstrumentCommunications and
 * ElleRel. The tests cover reading and setting the header, visual identify, the boot command
 * sequence, and a full load with its state changes. An Instrument serves the header of the file it
 * is given, with the serial number it is given. A loopback port with nobody listening stands for
 * an instrument that is off.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Talrelor;
using Talrelor.DALLENOR;
using Xunit;

public class InstrumentCommunicationsTests
{
    [Fact]
    public void CommandsReadIdentifyAndBootTheInstrument()
    {
        string folder = TestFiles.NewFolder();
        string running = TestFiles.WriteSft(Path.Combine(folder, "old.sft"), "Pump", "1.0", 0x1203, 0x1205);
        using (Instrument instrument = new Instrument(running, "SN7"))
        {
            InstrumentCommunications ic = new InstrumentCommunications();
            FlashHeader started = FlashHeader.Create(running);
            started.SerialNumber = "SN7";
            // The serial comes from the instrument, not the file, so the expected header gets SN7
            // before the comparison.
            Assert.True(ic.GetFlashHeader(instrument.Address) == started);
            Assert.True(ic.VisualIdentify(instrument.Address, 3));

            FlashHeader next = FlashHeader.Create(TestFiles.WriteSft(Path.Combine(folder, "new.sft"), "Pump", "2.0", 0x1203, 0x1205));
            // The commands run in this order: start the boot loader, erase with the new header,
            // send the image in records, then finish. Afterwards the instrument reports the new
            // header.
            Assert.True(ic.StartBootloader(instrument.Address));
            Assert.True(ic.EraseBootHeader(instrument.Address, next));
            Assert.True(ic.SendBootRecord(instrument.Address, new byte[100]));
            Assert.True(ic.SendBootRecord(instrument.Address, new byte[50]));
            Assert.True(ic.SendBootFinish(instrument.Address));

            Assert.True(ic.GetFlashHeader(instrument.Address) == next);
            Assert.Contains("blinks for 3 s", instrument.Output);
            // The two records of 100 and 50 bytes add up to the 150 bytes reported.
            Assert.Contains("150 image bytes", instrument.Output);
        }
        string nobody = "127.0.0.1:" + TestFiles.FreePort();
        // With no listener, both calls return a failure value instead of throwing.
        Assert.Null(new InstrumentCommunications().GetFlashHeader(nobody));
        Assert.False(new InstrumentCommunications().VisualIdentify(nobody, 3));
    }
}

public class ElleRelTests
{
    [Fact]
    public void ElleRelChecksPreparesAndLoadsAnInstrument()
    {
        string folder = TestFiles.NewFolder();
        string running = TestFiles.WriteSft(Path.Combine(folder, "old.sft"), "Pump", "1.0", 0x1203, 0x1205);
        string file = TestFiles.WriteSft(Path.Combine(folder, "new.sft"), "Pump", "2.0", 0x1203, 0x1205, 0xAB12, imageBytes: 400000);
        // Only prodIDExt differs, 0x1206 against 0x1205, that is ProductID 6 against 5, so
        // PrepareLoad refuses this file.
        string otherProduct = TestFiles.WriteSft(Path.Combine(folder, "other.sft"), "Pump", "2.0", 0x1203, 0x1206);
        // After the load the instrument waits 8 s for its power to be cycled.
        using (Instrument instrument = new Instrument(running, "SN7", 8))
        {
            ElleRel loader = new ElleRel();
            loader.IPAddress = instrument.Address;
            Assert.True(loader.Online);
            Assert.Equal("1.0", loader.InstrumentVersion);
            Assert.Equal("SN7", loader.SerialNumber);

            loader.FilePath = otherProduct;
            Assert.False(loader.PrepareLoad());
            Assert.Equal(LoaderErrorType.FileError, loader.ErrorType);

            loader = new ElleRel();
            loader.IPAddress = instrument.Address;
            loader.FilePath = file;
            Assert.Equal("2.0", loader.FileVersion);
            // FileChecksum is the file's check field 0xAB12, written as upper-case hex without a
            // prefix.
            Assert.Equal("AB12", loader.FileChecksum);
            Assert.True(loader.Online);
            Assert.True(loader.PrepareLoad());
            Assert.Equal(LoadingState.Prepared, loader.State);

            int percentChanges = 0;
            List<LoadingState> states = new List<LoadingState>();
            loader.PercentChanged += (s, e) => Interlocked.Increment(ref percentChanges);
            // A counter through Interlocked and a list under lock guard against events raised on
            // another thread.
            loader.StateChanged += (s, e) => { lock (states) states.Add(loader.State); };
            loader.Start();

            // Start returns only after the load and the 8 s power-cycle wait, so the final state
            // is checked at once. Prepared was reached before the handlers were added, so it is
            // not among the recorded states.
            Assert.Equal(LoadingState.Completed, loader.State);
            Assert.Equal(new List<LoadingState> { LoadingState.Loading, LoadingState.CyclePower, LoadingState.Completed }, states);
            Assert.True(percentChanges > 0);
            Assert.Equal("2.0", new InstrumentCommunications().GetFlashHeader(instrument.Address).Version);

            loader.SerialNumber = "SN8";
            // Setting SerialNumber writes the serial into the instrument's header.
            Assert.Equal("SN8", new InstrumentCommunications().GetFlashHeader(instrument.Address).SerialNumber);
            Assert.Equal("SN8", loader.SerialNumber);
        }
        ElleRel offline = new ElleRel();
        offline.IPAddress = "127.0.0.1:" + TestFiles.FreePort();
        Assert.False(offline.Online);
    }
}
