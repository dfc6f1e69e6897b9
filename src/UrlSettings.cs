namespace LordaRen;

/// <summary>
/// The start URL entered at the Ctrl+L prompt, kept beside the visual preferences.
/// </summary>
public static class UrlSettings
{
    public static string SettingsPath => Path.Combine(
        Path.GetDirectoryName(ViewerPreferences.SettingsPath)!,
        "start-url.txt");

    /// <summary>
    /// Null when nothing is saved, the file can't be read, or the text is not a URL that
    /// ViewerOptions.TryParseUrl accepts.
    /// </summary>
    public static Uri? ReadSavedUrl()
    {
        try
        {
            return File.Exists(SettingsPath) && ViewerOptions.TryParseUrl(File.ReadAllText(SettingsPath), out var url)
                ? url
                : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static void Save(Uri url)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, url.AbsoluteUri);
    }
}
