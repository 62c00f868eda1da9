using System.Runtime.InteropServices;

namespace Fit.Base.Utils;

/// <summary>
/// Win32 calls used to control which folders Windows searches when native libraries are loaded.
/// </summary>
public static class WinApi
{
    // Search first the application installation folder for the requested library before attempting to use the System32
    public const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

    // To register additional DLL directories in the standard search path
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    public static extern int AddDllDirectory(string NewDirectory);

    // The same as SetDllDirectory only allowing to select the path mode
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SetDefaultDllDirectories(uint DirectoryFlags);
}
