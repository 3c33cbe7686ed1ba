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

        Assert.Equal(0x1234ABCDU, header.IMGcheckField);
        Assert.Equal("Pump", header.ProdName);
        Assert.Equal("Ver 2.10", header.Version);
        Assert.Equal("FILE-SN", header.SerialNumber);
        Assert.Equal(0x1000U, header.LoadAddress);
        Assert.Equal(0x1004U, header.EntryAddress);
        Assert.True(header.ItisApplication);
        Assert.Equal(0x12, header.PersonalityID);
        Assert.Equal(0x03, header.CPUID);
        Assert.Equal(0x05, header.ProductID);
        Assert.Null(FlashHeader.Create(path + ".missing"));
    }
}
