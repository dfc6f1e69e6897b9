/*
 * Checks that preferences and the start URL round-trip through their settings files, that
 * out-of-range or malformed files read as null, and that the log trims URLs.
 */
using Xunit;

namespace LordaRen.Tests;

// LocalApplicationData follows XDG_DATA_HOME on Linux; the tests of one class never run in parallel.
public class SettingsTests
{
    private readonly string folder = Directory.CreateTempSubdirectory("lordaren-").FullName;

    /// <summary>
    /// xUnit builds a new instance per test, so each test starts with an empty settings folder.
    /// </summary>
    public SettingsTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);

    [Fact]
    public void PreferencesAreWrittenAndReadBack()
    {
        var preferences = new ViewerPreferences(720, 360, DeviceFrame.Mt90, 0.8, false, false, true);
        ViewerPreferences.Write(preferences);
        Assert.StartsWith(folder, ViewerPreferences.SettingsPath);
        Assert.Equal(preferences, ViewerPreferences.Read());
    }

    [Fact]
    public void PreferencesOutOfRangeOrMalformedAreRejected()
    {
        Assert.Null(ViewerPreferences.Read());
        // Scale 2.5 lies outside the accepted range, so the written file reads back as null.
        ViewerPreferences.Write(new ViewerPreferences(360, 640, DeviceFrame.Tc, 2.5, true, true));
        Assert.Null(ViewerPreferences.Read());
        // 42 is not a defined frame value, so the whole file is rejected.
        File.WriteAllText(ViewerPreferences.SettingsPath, """{"Width":360,"Height":640,"Frame":42,"Scale":1}""");
        Assert.Null(ViewerPreferences.Read());
        File.WriteAllText(ViewerPreferences.SettingsPath, "{");
        Assert.Null(ViewerPreferences.Read());
    }

    [Fact]
    public void StartUrlIsSavedAndReadBack()
    {
        Assert.Null(UrlSettings.ReadSavedUrl());
        UrlSettings.Save(new Uri("https://shop.example/start?store=4"));
        Assert.Equal(new Uri("https://shop.example/start?store=4"), UrlSettings.ReadSavedUrl());
        Assert.Equal(Path.GetDirectoryName(ViewerPreferences.SettingsPath), Path.GetDirectoryName(UrlSettings.SettingsPath));
    }

    [Fact]
    public void SavedStartUrlThatIsNotHttpIsRejected()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(UrlSettings.SettingsPath)!);
        // Only http and https start URLs are read back; any other scheme gives null.
        File.WriteAllText(UrlSettings.SettingsPath, "file:///etc/passwd");
        Assert.Null(UrlSettings.ReadSavedUrl());
    }

    [Fact]
    public void LogKeepsOnlySchemeAndHostOfAUrl()
    {
        var path = Path.Combine(folder, "logs", "viewer.log");
        var log = new DiagnosticLog(path);
        // Port, path, query and fragment are all dropped from the logged address.
        log.Write("Navigation started", new Uri("https://shop.example:8443/cart/42?token=secret#pay"));
        log.Write("Viewer closed");
        var lines = File.ReadAllLines(path);
        Assert.Equal(2, lines.Length);
        Assert.EndsWith(" Navigation started https://shop.example", lines[0]);
        Assert.EndsWith(" Viewer closed", lines[1]);
    }
}
