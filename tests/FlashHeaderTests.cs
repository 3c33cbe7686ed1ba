/*
 * Checks FlashHeader in four ways: reading it from a file in the fixed layout, round trips through
 * the compact and fixed byte layouts, equality by field, and the length check in Load.
 */
using System;
using System.IO;
using Talrelor;
using Xunit;

public class FlashHeaderTests
{
    [Fact]
    public void CreateReadsAFixedLayoutFile()
    {
        string path = TestFiles.WriteSft(Path.Combine(TestFiles.NewFolder(), "a.sft"), "Pump", "Ver 2.10", 0x00001203, 0x00001205);
        FlashHeader header = FlashHeader.Create(path);

        // 0x1234ABCD is the check field that WriteSft writes when none is given.
        Assert.Equal(0x1234ABCDU, header.IMGcheckField);
        Assert.Equal("Pump", header.ProdName);
        Assert.Equal("Ver 2.10", header.Version);
        Assert.Equal("FILE-SN", header.SerialNumber);
        Assert.Equal(0x1000U, header.LoadAddress);
        Assert.Equal(0x1004U, header.EntryAddress);
        Assert.True(header.ItisApplication);
        // The IDs are split from the written values: productID 0x1203 gives personality 0x12 and
        // CPUID 0x03, and the low byte of prodIDExt 0x1205 gives ProductID 0x05.
        Assert.Equal(0x12, header.PersonalityID);
        Assert.Equal(0x03, header.CPUID);
        Assert.Equal(0x05, header.ProductID);
        // A missing file yields null rather than an exception.
        Assert.Null(FlashHeader.Create(path + ".missing"));
    }
}

public class FlashHeaderLayoutTests
{
    static FlashHeader Sample()
    {
        FlashHeader header = new FlashHeader();
        header.IMGcheckField = 0xCAFE;
        header.FILEcheckField = 0xBEEF;
        header.ProdName = "Detector";
        header.Version = "3.1";
        header.SerialNumber = "SN42";
        header.productID = 0x1203;
        header.prodIDExt = 0x1205;
        header.LoadAddress = 1;
        header.EndAddress = 2;
        header.EntryAddress = 3;
        header.ItisApplication = true;
        return header;
    }

    [Fact]
    public void CompactLayoutRoundTripsToAnEqualHeader()
    {
        FlashHeader header = Sample();
        FlashHeader read = new FlashHeader();
        // GetBytes(false) writes the compact layout, and Load reads it back.
        read.Load(header.GetBytes(false));

        Assert.True(read == header);
        Assert.Equal(header.GetHashCode(), read.GetHashCode());
        Assert.True(read.Equals(header));
    }

    [Fact]
    public void FixedLayoutIs284BytesAndRoundTrips()
    {
        FlashHeader header = Sample();
        byte[] bytes = header.GetBytes(true);
        FlashHeader read = new FlashHeader();
        read.Load(bytes);

        // The fixed layout is 284 bytes, with ProdName starting at offset 8 ('D' of Detector) and
        // Version at offset 92 ('3' of 3.1).
        Assert.Equal(284, bytes.Length);
        Assert.Equal((byte)'D', bytes[8]);
        Assert.Equal((byte)'3', bytes[92]);
        Assert.True(read == header);
    }

    [Fact]
    public void HeadersDifferingInOneFieldAreNotEqual()
    {
        FlashHeader other = Sample();
        other.EntryAddress = 4;

        Assert.True(other != Sample());
        Assert.False(Sample().Equals(other));
        // Comparing with null through == gives false instead of throwing.
        Assert.False(Sample() == null);
    }

    [Fact]
    public void LoadRefusesALengthOutside38To284()
    {
        // 285 is one byte past the fixed layout's 284. Load throws a plain Exception, which
        // Assert.Throws<Exception> requires exactly.
        Exception error = Assert.Throws<Exception>(() => new FlashHeader().Load(new byte[285]));
        Assert.Equal("Invalid FlashHeader", error.Message);
    }
}
