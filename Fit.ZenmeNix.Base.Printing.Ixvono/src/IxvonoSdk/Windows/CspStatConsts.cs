/*
 * Gathers named numeric arguments and results for the Windows native printer calls, nested by
 * setting: cutter modes, print speeds, retry on or off, resolutions, and status codes.
 */
namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.Windows
{
    public static class CspStatConsts
    {
        public static class CUTTER_MODE
        {
            public const uint CUTTER_MODE_2INCHCUT = 0x00000078;
            public const uint CUTTER_MODE_NONSCRAP = 0x00000001;
            public const uint CUTTER_MODE_SINGLECUT = 0x00000002;
            public const uint CUTTER_MODE_STANDARD = 0x00000000;
        }

        public static class PRINTSPEED
        {
            public const int PRINTSPEED_HIGH_DENSITY = 3;
            public const int PRINTSPEED_HIGH_QUALITY = 2;
            public const int PRINTSPEED_NORMAL = 0;
        }

        public static class PRINT_RETRY
        {
            public const int PRINT_RETRY_OFF = 0;
            public const int PRINT_RETRY_ON = 1;
        }

        public static class RESOLUTION
        {
            public const int RESOLUTION300 = 300;
            public const int RESOLUTION334 = 334;
            public const int RESOLUTION600 = 600;
        }

        public static class STATUS
        {
            /// <summary>
            /// Both status values have the high bit 0x80000000 set; the timeout value is that plus
            /// 1.
            /// </summary>
            public const uint STATUS_ERROR = 0x80000000;

            public const uint CSPSTATUS_TIMEOUT = 0x80000001;
        }
    }
}
