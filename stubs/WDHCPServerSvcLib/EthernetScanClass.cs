// Stand-in for the scan interface of the instruments' DHCP service (WDHCPServerSvcLib), a server
// that can't be had here. It returns the instrument list document stored in the file that the
// environment variable WDHCP_INSTRUMENTS names, or an empty list document.
namespace WDHCPServerSvcLib
{
    using System;
    using System.IO;

    public class EthernetScanClass
    {
        public string GetFullInstrumentList()
        {
            string path = Environment.GetEnvironmentVariable("WDHCP_INSTRUMENTS");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                return File.ReadAllText(path);
            return "<?xml version='1.0'?><Instruments></Instruments>";
        }
    }
}
