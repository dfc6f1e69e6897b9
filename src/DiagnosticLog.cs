using System.Globalization;

namespace LordaRen;

/// <summary>
/// The --log / --log-file diagnostic log. Privacy-conscious: a URL is written as scheme and host
/// only, and no page content or typed text is written.
/// </summary>
public sealed class DiagnosticLog(string? logFile)
{
    private readonly string path = logFile ?? Path.Combine(
        Path.GetDirectoryName(ViewerPreferences.SettingsPath)!,
        "viewer.log");

    public void Write(string message, Uri? url = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var site = url is null ? "" : $" {url.Scheme}://{url.Host}";
        File.AppendAllText(path, $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)} {message}{site}{Environment.NewLine}");
    }
}
