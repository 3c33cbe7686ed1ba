/*
 * Wraps a native library that loads firmware, returns header and status XML, makes a device
 * identify itself and sets its serial number. The two XML getters copy the native BSTR into a
 * managed string and free it at once, so callers only ever hold managed strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Talrelor.DALLENOR
{
    class FirmwareLoader
    {
        /// <summary>
        /// Both strings go to native code as BSTRs, and the bool result uses default bool return
        /// marshalling.
        /// </summary>
        [DllImport("FirmwareLoader.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool LoadFirmware([MarshalAs(UnmanagedType.BStr)]String arg1, [MarshalAs(UnmanagedType.BStr)]String arg2);         

        [DllImport("FirmwareLoader.dll", EntryPoint = "GetHeaderXML", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr interGetHeaderXML([MarshalAs(UnmanagedType.BStr)]String location);

        [DllImport("FirmwareLoader.dll", EntryPoint="GetStatusXML", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr interGetStatusXML();

        [DllImport("FirmwareLoader.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void VisualIdentify([MarshalAs(UnmanagedType.BStr)]String ipaddress, System.Int32 secs);

        [DllImport("FirmwareLoader.dll", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSerialNumber([MarshalAs(UnmanagedType.BStr)]String ipaddress, [MarshalAs(UnmanagedType.BStr)] String serialnumber);

        public static String GetHeaderXML(String location)
        { 
            // The returned BSTR is the caller's to free.
            System.IntPtr bstr = interGetHeaderXML(location);
            // PtrToStringBSTR copies the text, so xml stays valid after the BSTR is freed on the
            // next line.
            String xml = Marshal.PtrToStringBSTR(bstr);
            Marshal.FreeBSTR(bstr);
            return xml;
        }

        public static String GetStatusXML()
        { 
            try 
            {
                System.IntPtr bstr = interGetStatusXML();
                String xml = Marshal.PtrToStringBSTR(bstr);
                Marshal.FreeBSTR(bstr);
                return xml;
            }
            catch
            {
                // Any failure in the native call or the copy gives a well-formed but empty
                // LoadingStatus document instead of an exception, so callers can always parse the
                // result.
                String ret = "<?xml version='1.0'?>";
                ret += "<LoadingStatus>";
                ret += "</LoadingStatus>";
                return ret;
            }
        }
    }
}
