using System;
using System.Runtime.InteropServices;

namespace SharpLib
{
    public static class NativeMethods
    {
        // Коды ошибок Win32
        private const uint ERROR_MOD_NOT_FOUND = 126;
        private const uint ERROR_PROC_NOT_FOUND = 127;

        [ThreadStatic]
        private static uint _lastError;

        /// <summary>
        /// flags are not used: the normal search order of the system applies. Returns IntPtr.Zero
        /// when the library cannot be loaded.
        /// </summary>
        public static IntPtr LoadLibraryEx(string fileName, IntPtr hFile, int flags)
        {
            IntPtr handle;
            if (!NativeLibrary.TryLoad(fileName, out handle))
            {
                _lastError = ERROR_MOD_NOT_FOUND;
                return IntPtr.Zero;
            }
            return handle;
        }

        public static IntPtr GetProcAddress(IntPtr hModule, string procName)
        {
            IntPtr address;
            if (!NativeLibrary.TryGetExport(hModule, procName, out address))
            {
                _lastError = ERROR_PROC_NOT_FOUND;
                return IntPtr.Zero;
            }
            return address;
        }

        public static bool FreeLibrary(IntPtr hModule)
        {
            NativeLibrary.Free(hModule);
            return true;
        }

        /// <summary>
        /// Code of the last failure on this thread, as Win32 GetLastError would give it.
        /// </summary>
        public static uint GetLastError()
        {
            return _lastError;
        }
    }
}
