/*
 * Sets the Windows DLL search directory, choosing between a 32-bit and a 64-bit folder by the
 * pointer size of the running process.
 */
using System;
using System.Runtime.InteropServices;
namespace View
{
    public static class DllSearchPath
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);
        public static void Add(string path)
        {
            SetDllDirectory(path);
        }
        public static void Add(string x86path, string x64path)
        {
            // IntPtr.Size is 4 or 8 bytes, so addrSize is 32 or 64; any other size throws instead
            // of setting a path.
            int addrSize = IntPtr.Size * 8;
            switch (addrSize) {
                case 32:
                    Add(x86path);
                    break;
                case 64:
                    Add(x64path);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
