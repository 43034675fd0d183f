using System;
using System.Runtime.InteropServices;

namespace VelneVo
{
    /// <summary>
    /// kernel32 entry points that DownloadInstall uses to load StoreWrapper.dll by path and find
    /// its exports.
    /// </summary>
    public static class Nativecs
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int LoadLibrary(string path);

        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr GetProcAddress(int hModule, string name);
    }
}
