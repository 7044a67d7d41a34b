/*
 * Reports the processor's word size and exposes a disk free-space query, both through Kernel32
 * calls. GetCPUBitSize fills a SYSTEM_INFO structure through GetSystemInfo and maps its
 * architecture field to 32, 64 or 0. GetDiskFreeSpaceEx is exposed directly to callers, who see
 * failure as a false result with the Win32 error kept for Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.SetupGen.Helpers.SystemInfo
{
    /// <summary>
    /// Provide hardware information
    /// </summary>
    public class HardwareInfo
    {
        /// <summary>
        /// Fills the caller's structure in place, so the managed struct must match the native
        /// layout field for field.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern void GetSystemInfo([MarshalAs(UnmanagedType.Struct)]ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Gets the free space information.
        /// </summary>
        /// <param name="lpDirectoryName">Name of the lp directory.</param>
        /// <param name="lpFreeBytesAvailable">The lp free bytes available.</param>
        /// <param name="lpTotalNumberOfBytes">The lp total number of bytes.</param>
        /// <param name="lpTotalNumberOfFreeBytes">The lp total number of free bytes.</param>
        /// <returns></returns>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
                                                        out UInt64 lpFreeBytesAvailable,
                                                        out UInt64 lpTotalNumberOfBytes,
                                                        out UInt64 lpTotalNumberOfFreeBytes);
        /// <summary>
        /// Gets the CPU bit size.
        /// </summary>
        /// <returns></returns>
        public static int GetCPUBitSize()
        {
            SYSTEM_INFO si;
            try
            {
                // get system info
                si = new SYSTEM_INFO();
                GetSystemInfo(ref si);
            }
            catch (System.Exception)
            {
                throw;
            }
            // Architecture value 0 gives 32 and value 9 gives 64; any other value returns 0, so
            // callers must read 0 as a size that could not be determined.
            if (0 == (int)si.uProcessorInfo.wProcessorArchitecture)
            {
                return 32;
            }
            else if (9 == (int)si.uProcessorInfo.wProcessorArchitecture)
            {
                return 64;
            }
            return 0;
        }

        #region Defines

        /// <summary>
        /// Fields are declared in native order with the default sequential layout;
        /// dwActiveProcessorMask is IntPtr, so its size follows the bitness of the process.
        /// </summary>
        private struct SYSTEM_INFO
        {
            internal _PROCESSOR_INFO_UNION uProcessorInfo;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public IntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort dwProcessorLevel;
            public ushort dwProcessorRevision;
        }
        [StructLayout(LayoutKind.Explicit)]
        private struct _PROCESSOR_INFO_UNION
        {
            /// <summary>
            /// dwOemId and wProcessorArchitecture share offset 0, so the architecture is read from
            /// the low two bytes of the same four-byte field, and wReserved covers the upper two.
            /// </summary>
            [FieldOffset(0)]
            internal uint dwOemId;
            [FieldOffset(0)]
            internal ushort wProcessorArchitecture;
            [FieldOffset(2)]
            internal ushort wReserved;
        }
        #endregion
    }
}
