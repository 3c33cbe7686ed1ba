/*
 * Holds the fields of a firmware flash header and converts them to and from two byte layouts. The
 * fixed layout is exactly 284 bytes, with three 84-byte NUL-padded strings. The compact layout
 * gives each string a 2-byte length prefix and is 38 to 283 bytes long. Load(string) reads the
 * fixed layout from the start of a file, Load(byte[]) picks the layout by array length, and
 * GetBytes writes either layout. All multi-byte values go through BitConverter, so they follow the
 * machine's byte order, and equality, hashing and ToString cover the same eleven fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Talrelor
{
    public class FlashHeader
    {
        /// <summary>
        /// Max size in bytes that will be read from the binary buffer when initializing a Flash Header.
        /// </summary>
        public const int FLASHHEADER_MAX_SIZE = 284;
        /// <summary>
        /// Smallest compact header: 8 bytes of check fields, three 2-byte length prefixes and 24
        /// bytes for the five 32-bit fields and the flag, with the flag counted as 4 bytes; three
        /// empty strings give exactly this size.
        /// </summary>
        public const int FLASHHEADER_MIN_SIZE = 38;
        /// <summary>
        /// Width of each string slot in the fixed layout, so 8 + 3 × 84 = 260 is the offset where
        /// productID starts.
        /// </summary>
        public const int MAX_STRINGSIZE = 84;
        public UInt32 IMGcheckField;
        public UInt32 FILEcheckField;
        public string ProdName;
        public string Version;
        public string SerialNumber;
        public UInt32 productID;
        public UInt32 prodIDExt;
        public UInt32 LoadAddress;
        public UInt32 EndAddress;
        public UInt32 EntryAddress;
        public bool ItisApplication;

        /// <summary>
        /// Returns null instead of throwing when the file cannot be opened or read, so callers must
        /// check the result.
        /// </summary>
        public static FlashHeader Create(String filepath)
        {
            try
            {
                return new FlashHeader(filepath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The header's fields stay at their defaults, with null strings, until a Load call fills
        /// them.
        /// </summary>
        public static FlashHeader Create()
        {
            try
            {
                return new FlashHeader();
            }
            catch
            {
                return null;
            }
        }

        public FlashHeader()
        {
        }

        /// <summary>
        /// Initialize a Flash Header from a binary file.
        /// </summary>
        /// <param name="filepath">path to binary</param>
        public FlashHeader(String filepath)
        {
            Load(filepath);
        }

        /// <summary>
        /// Takes byte 1 of productID in BitConverter order; on a little-endian machine 0x00001203
        /// gives 0x12 = 18 here and 3 from CPUID.
        /// </summary>
        public int PersonalityID
        {
            get
            {
                byte[] ids = BitConverter.GetBytes(productID);
                return ids[1];
            }
        }

        public int CPUID
        {
            get
            {
                byte[] ids = BitConverter.GetBytes(productID);
                return ids[0];
            }
        }

        /// <summary>
        /// Takes only byte 0 of prodIDExt, which is the lowest-order byte on little-endian
        /// machines; the other three bytes are ignored.
        /// </summary>
        public int ProductID
        { 
            get
            {
                byte[] ids = BitConverter.GetBytes(prodIDExt);
                return ids[0];            
            }
        }

        public void Load(String filepath)
        {
            // A file shorter than 284 bytes leaves the rest of the buffer zero, so missing fields
            // read as 0, empty strings and false; bytes past 284 are never read.
            byte[] fhbuffer = new byte[FLASHHEADER_MAX_SIZE];
            using (System.IO.FileStream f = File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                f.Read(fhbuffer, 0, fhbuffer.Length);
                f.Close();
            }

            // Fixed layout: offsets 0 and 4 hold the check fields, 8, 92 and 176 the strings, 260
            // to 276 the five 32-bit fields, and 280 the flag.
            int index = 0;

            IMGcheckField = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);
            FILEcheckField = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);


            ProdName = "";
            int indexProdName = index; index += MAX_STRINGSIZE;
            Version = "";
            int indexProdVersion = index; index += MAX_STRINGSIZE;
            SerialNumber = "";
            int indexserialnumber = index; index += MAX_STRINGSIZE;
            // Each byte becomes the char with the same code (0–255), so no text encoding is
            // applied.
            for (int i = 0; i < MAX_STRINGSIZE; ++i)
            {
                ProdName += Convert.ToChar(fhbuffer[indexProdName + i]).ToString();
                Version += Convert.ToChar(fhbuffer[indexProdVersion + i]).ToString();
                SerialNumber += Convert.ToChar(fhbuffer[indexserialnumber + i]).ToString();
            }

            // Only trailing NULs are removed; a NUL followed by other bytes inside the slot stays
            // part of the string.
            ProdName = ProdName.TrimEnd(new char[] { '\0' });
            Version = Version.TrimEnd(new char[] { '\0' });
            SerialNumber = SerialNumber.TrimEnd(new char[] { '\0' });

            productID = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);
            prodIDExt = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);
            LoadAddress = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);
            EndAddress = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);
            EntryAddress = BitConverter.ToUInt32(fhbuffer, index);
            index += sizeof(uint);
            // ToBoolean reads one byte and is true for any nonzero value.
            ItisApplication = BitConverter.ToBoolean(fhbuffer, index);
            index += sizeof(uint);

        }

        /// <summary>
        /// Chooses the layout by length alone: exactly 284 bytes means the fixed layout, 38 to 283
        /// the compact one, and any other length, including an empty array, throws; a null array
        /// throws NullReferenceException.
        /// </summary>
        public void Load(byte[] flashheaderbytes)
        {
            if (flashheaderbytes.Length == FLASHHEADER_MAX_SIZE)
            {
                // Same offsets as Load(string), written as constants.
                IMGcheckField = BitConverter.ToUInt32(flashheaderbytes, 0);
                FILEcheckField = BitConverter.ToUInt32(flashheaderbytes, 4);
                ProdName = "";
                int indexProdName = 8;
                Version = "";
                int indexProdVersion = 92;
                SerialNumber = "";
                int indexserialnumber = 176;
                for (int i = 0; i < MAX_STRINGSIZE; ++i)
                {
                    ProdName += Convert.ToChar(flashheaderbytes[indexProdName + i]).ToString();
                    Version += Convert.ToChar(flashheaderbytes[indexProdVersion + i]).ToString();
                    SerialNumber += Convert.ToChar(flashheaderbytes[indexserialnumber + i]).ToString();
                }
                ProdName = ProdName.TrimEnd(new char[] { '\0' });
                Version = Version.TrimEnd(new char[] { '\0' });
                SerialNumber = SerialNumber.TrimEnd(new char[] { '\0' });
                productID = BitConverter.ToUInt32(flashheaderbytes, 260);
                prodIDExt = BitConverter.ToUInt32(flashheaderbytes, 264);
                LoadAddress = BitConverter.ToUInt32(flashheaderbytes, 268);
                EndAddress = BitConverter.ToUInt32(flashheaderbytes, 272);
                EntryAddress = BitConverter.ToUInt32(flashheaderbytes, 276);
                ItisApplication = BitConverter.ToBoolean(flashheaderbytes, 280);
            }
            else if (flashheaderbytes.Length < FLASHHEADER_MAX_SIZE
                && flashheaderbytes.Length >= FLASHHEADER_MIN_SIZE)
            {
                // Compact layout: each string is a UInt16 length followed by that many single-byte
                // chars, and the numeric fields follow the last string directly. For example, the
                // name "AB\0" is stored at offset 8 as 03 00 41 42 00, so the version prefix
                // starts at offset 13.
                int index = 0;
                UInt16 strlength = 0x0000;
                IMGcheckField = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                FILEcheckField = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                strlength = BitConverter.ToUInt16(flashheaderbytes, index); index += sizeof(ushort);
                string prodname = "";
                // Lengths come from the data, so a prefix that runs past the end of the array
                // throws IndexOutOfRangeException, which the caller sees.
                for (int i = 0; i < strlength; ++i)
                {
                    prodname += Convert.ToChar(flashheaderbytes[index++]);
                }
                ProdName = prodname.TrimEnd(new char[] { '\0' });

                strlength = BitConverter.ToUInt16(flashheaderbytes, index); index += sizeof(ushort);
                string version = "";
                for (int i = 0; i < strlength; ++i)
                {
                    version += Convert.ToChar(flashheaderbytes[index++]);
                }
                Version = version.TrimEnd(new char[] { '\0' });

                strlength = BitConverter.ToUInt16(flashheaderbytes, index); index += sizeof(ushort);
                string serial = "";
                for (int i = 0; i < strlength; ++i)
                {
                    serial += Convert.ToChar(flashheaderbytes[index++]);
                }
                SerialNumber = serial.TrimEnd(new char[] { '\0' });

                productID = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                prodIDExt = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                LoadAddress = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                EndAddress = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                EntryAddress = BitConverter.ToUInt32(flashheaderbytes, index); index += sizeof(uint);
                ItisApplication = BitConverter.ToBoolean(flashheaderbytes, index);

            }
            else
            {
                throw (new Exception("Invalid FlashHeader"));
            }
        }

        /// <summary>
        /// With true, writes the 284-byte fixed layout; with false, writes the compact layout that
        /// Load(byte[]) reads back. Each char is converted to exactly one byte, so a char above 255
        /// throws OverflowException.
        /// </summary>
        public byte[] GetBytes(Boolean padstringswithnulls)
        {
            string prodname = ProdName;
            string version = Version;
            string serial = SerialNumber;

            byte[] flashheader;

            if (padstringswithnulls)
            {
                // PadRight never shortens a string, so each string must be at most 84 characters
                // to keep the later fields at their fixed offsets.
                prodname = prodname.PadRight(MAX_STRINGSIZE, '\0');
                version = version.PadRight(MAX_STRINGSIZE, '\0');
                serial = serial.PadRight(MAX_STRINGSIZE, '\0');
                flashheader = new byte[FLASHHEADER_MAX_SIZE];
            }
            else
            {
                // Every compact string ends in a NUL and its length prefix counts it, so "AB" is
                // written as 03 00 41 42 00.
                if (!prodname.EndsWith("\0")) prodname += "\0";
                if (!version.EndsWith("\0")) version += "\0";
                if (!serial.EndsWith("\0")) serial += "\0";
                // Sized from FLASHHEADER_MIN_SIZE, which counts the flag as 4 bytes; the flag is
                // written as 1 byte, so the last three bytes stay zero. Three empty strings give
                // 38 + 1 + 1 + 1 = 41 bytes.
                flashheader = new byte[FLASHHEADER_MIN_SIZE + prodname.Length + version.Length + serial.Length];
            }

            int index = 0;
            byte[] bytes = BitConverter.GetBytes(IMGcheckField);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            bytes = BitConverter.GetBytes(FILEcheckField);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            // Only the compact layout carries length prefixes.
            if (!padstringswithnulls)
            {
                bytes = BitConverter.GetBytes((UInt16)prodname.Length);
                bytes.CopyTo(flashheader, index);
                index += bytes.Length;
            }

            for (int i = 0; i < prodname.Length; ++i)
            {
                flashheader[index] = Convert.ToByte(prodname[i]);
                index++;
            }

            if (!padstringswithnulls)
            {
                bytes = BitConverter.GetBytes((UInt16)version.Length);
                bytes.CopyTo(flashheader, index);
                index += bytes.Length;
            }

            for (int i = 0; i < version.Length; ++i)
            {
                flashheader[index] = Convert.ToByte(version[i]);
                index++;
            }

            if (!padstringswithnulls)
            {
                bytes = BitConverter.GetBytes((UInt16)serial.Length);
                bytes.CopyTo(flashheader, index);
                index += bytes.Length;
            }

            for (int i = 0; i < serial.Length; ++i)
            {
                flashheader[index] = Convert.ToByte(serial[i]);
                index++;
            }

            bytes = BitConverter.GetBytes(productID);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            bytes = BitConverter.GetBytes(prodIDExt);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            bytes = BitConverter.GetBytes(LoadAddress);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            bytes = BitConverter.GetBytes(EndAddress);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            bytes = BitConverter.GetBytes(EntryAddress);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            // BitConverter.GetBytes(bool) yields one byte, 1 or 0, which lands at offset 280 in
            // the fixed layout.
            bytes = BitConverter.GetBytes(ItisApplication);
            bytes.CopyTo(flashheader, index);
            index += bytes.Length;

            return flashheader;
        }

        /// <summary>
        /// Reference equality handles the case where both are null, and a single null then means
        /// unequal. Otherwise every serialized field must match, and strings are compared
        /// ordinally.
        /// </summary>
        public static bool operator ==(FlashHeader lhs, FlashHeader rhs)
        {
            if (System.Object.ReferenceEquals(lhs, rhs)) return true;
            if (System.Object.Equals(lhs, null) || System.Object.Equals(rhs, null)) return false;
            if (lhs.IMGcheckField != rhs.IMGcheckField)
                return false;
            if (lhs.FILEcheckField != rhs.FILEcheckField)
                return false;
            if (lhs.ProdName != rhs.ProdName)
                return false;
            if (lhs.Version != rhs.Version)
                return false;
            if (lhs.SerialNumber != rhs.SerialNumber)
                return false;
            if (lhs.productID != rhs.productID)
                return false;
            if (lhs.prodIDExt != rhs.prodIDExt)
                return false;
            if (lhs.LoadAddress != rhs.LoadAddress)
                return false;
            if (lhs.EndAddress != rhs.EndAddress)
                return false;
            if (lhs.EntryAddress != rhs.EntryAddress)
                return false;
            if (lhs.ItisApplication != rhs.ItisApplication)
                return false;
            return true;
        }

        public static bool operator !=(FlashHeader lhs, FlashHeader rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// A non-FlashHeader argument fails the cast and gives false; a null argument casts to null
        /// and gives false through the operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                return this == (FlashHeader)obj;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Built from ToString, which lists the same fields the operator compares, so equal headers
        /// always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            string me = ToString();
            return me.GetHashCode();
        }

        /// <summary>
        /// Writes one line per field in declaration order, with numbers in decimal. GetHashCode
        /// also depends on this text, so any field added to equality must be added here too.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(400);

            sb.AppendLine(IMGcheckField.ToString());
            sb.AppendLine(FILEcheckField.ToString());
            sb.AppendLine(ProdName);
            sb.AppendLine(Version);
            sb.AppendLine(SerialNumber);
            sb.AppendLine(productID.ToString());
            sb.AppendLine(prodIDExt.ToString());
            sb.AppendLine(LoadAddress.ToString());
            sb.AppendLine(EndAddress.ToString());
            sb.AppendLine(EntryAddress.ToString());
            sb.AppendLine(ItisApplication.ToString());
            return sb.ToString();
        }

    }
}
