namespace Talrelor
{
    public struct LOADCMDS
    {
        // Commands List
        public const int GET_INFO = 0x06;
        /// <summary>
        /// Nested so the boot-record sequence reads as LOADCMDS.BOOTLOADER.
        /// </summary>
        public struct BOOTLOADER
        {
            public const int BOOT_HEADER = 0x0D;
            public const int BOOT_RECORD = 0x21;
            public const int BOOT_FINISH = 0x24;
        }
        public const int VISUAL_IDENTIFY_ON = 0x28;
        public const int VISUAL_IDENTIFY_OFF = 0x29;
        public const int START_BOOTLOADER = 0xFE;

        // Error List
        public struct ERROR
        {
            /// <summary>
            /// Error codes start at 1000, which keeps them distinct from the zero response codes.
            /// </summary>
            public const int STREAM_ERROR = 1000;   // Communications Stream Error
            public const int UNKNOWN_CMND = 1011;   // Unknown Command
            public const int UNKNOWN_FLASH = 1012;   // Unknown Flash Type
            public const int NO_FLHEADER = 1015;   // No Flash Header Record
            public const int DBL_FLHEADER = 1016;   // Duplicate Flash Header
            public const int FLWRITE_ERR = 1034;   // Flash Write Error

        }
        // Response Code List
        public struct RESPONSE
        {
            /// <summary>
            /// Every response code is 0, so a returned value cannot tell these outcomes apart.
            /// </summary>
            public const int ALL_OK = 0;   // No Error Occurred
            public const int FLASH_IDOK = 0;   // Flash ID Check Completed OK
            public const int FLASH_INITOK = 0;   // Flash Initcheck Completed OK
            public const int FLWRITE_OK = 0;   // Flash Write Completed OK
        }
    }
}
