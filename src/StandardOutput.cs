using System.Runtime.InteropServices;

namespace LordaRen;

/// <summary>
/// Finds a console for App's messages: standard output redirected to a file or pipe, or the
/// console of the process that started the viewer.
/// </summary>
public static class StandardOutput
{
    private const int StdOutputHandle = -11;
    private const int FileTypeDisk = 1;
    private const int FileTypePipe = 3;
    private const int AttachParentProcess = -1;

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetStdHandle(int handle);

    [DllImport("kernel32.dll")]
    private static extern int GetFileType(IntPtr file);

    [DllImport("kernel32.dll")]
    private static extern bool AttachConsole(int processId);

    public static bool Initialize() =>
        GetFileType(GetStdHandle(StdOutputHandle)) is FileTypeDisk or FileTypePipe || AttachConsole(AttachParentProcess);
}
