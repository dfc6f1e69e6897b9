/*
 * Checks command-line parsing: precedence of help and version, defaults, device presets with
 * orientation, explicit overrides, and the exact error text for each rejected input. TryParse
 * returns null options whenever help, version or an error ends parsing, and TryParseUrl accepts
 * only absolute http or https URLs with a host and no user name or password.
 */
using Xunit;

namespace LordaRen.Tests;

public class ViewerOptionsTests
{
    [Fact]
    public void HelpWinsOverVersionAndInvalidArguments()
    {
        // Help is reported even when the same arguments hold version, unknown and incomplete
        // options.
        Assert.True(ViewerOptions.TryParse(["--version", "--bogus", "--screen", "/?"], out var options, out _, out var help, out var version));
        Assert.True(help);
        Assert.False(version);
        Assert.Null(options);
    }

    [Fact]
    public void VersionIsReported()
    {
        // Option names are matched without regard to case.
        Assert.True(ViewerOptions.TryParse(["--VERSION"], out var options, out _, out var help, out var version));
        Assert.True(version);
        Assert.False(help);
        Assert.Null(options);
    }

    [Fact]
    public void NoArgumentsGiveTheDefaults()
    {
        Assert.True(ViewerOptions.TryParse([], out var options, out _, out _, out _));
        Assert.Equal(ViewerOptions.DefaultUrl, options!.Url);
        Assert.True(options.UsedDefaultUrl);
        // With no arguments the Vector frame is used at 354 × 636, scale 1.0, fitted to the screen
        // and resizable.
        Assert.Equal((354, 636, DeviceFrame.Vector, 1.0), (options.ScreenWidth, options.ScreenHeight, options.Frame, options.Scale));
        Assert.Equal(ViewerSession.Persistent, options.Session);
        Assert.True(options.FitScreen && options.Resizable);
    }

    [Fact]
    public void UrlWithDeviceInLandscapeSwapsThePresetViewport()
    {
        // The Tablet10 preset is portrait, so --landscape gives 1280 × 800. The option value and
        // the log path keep their case.
        Assert.True(ViewerOptions.TryParse(["https://example.com/app?x=1", "--device=TABLET10", "--landscape", "--temporary-session", "--log-file", "Logs/View.log"],
            out var options, out _, out _, out _));
        Assert.Equal(new Uri("https://example.com/app?x=1"), options!.Url);
        Assert.False(options.UsedDefaultUrl);
        Assert.Equal((1280, 800, DeviceFrame.Tablet10, true), (options.ScreenWidth, options.ScreenHeight, options.Frame, options.Landscape));
        Assert.Equal(ViewerSession.Temporary, options.Session);
        Assert.True(options.LogEnabled);
        Assert.Equal("Logs/View.log", options.LogFile);
    }

    [Fact]
    public void ExplicitFrameAndScreenWinOverTheDevice()
    {
        // --frame and --screen override the device preset, and the explicit screen is not swapped
        // by --landscape.
        Assert.True(ViewerOptions.TryParse(["--frame", "slim", "--device", "ct40", "--screen", "400X700", "--landscape", "--scale", "0.75"],
            out var options, out _, out _, out _));
        Assert.Equal((400, 700, DeviceFrame.Slim, 0.75), (options!.ScreenWidth, options.ScreenHeight, options.Frame, options.Scale));
    }

    /// <summary>
    /// An option followed by another option counts as missing its value. A width of 239 is one
    /// below the minimum. NaN fails the range check.
    /// </summary>
    [Theory]
    [InlineData("Duplicate/conflicting option: --no-fit-screen", "--fit-screen", "--no-fit-screen")]
    [InlineData("Missing value for --log-file", "--log-file", "--log")]
    [InlineData("Empty value for --screen", "--screen=")]
    [InlineData("Invalid --screen; expected WIDTHxHEIGHT (240-1440 by 320-2560).", "--screen", "239x640")]
    [InlineData("Invalid --scale; allowed 0.50-2.00.", "--scale", "NaN")]
    [InlineData("Invalid --frame: vector, rugged, tc, slim, tablet8, tablet10, ct47, memor11, tc26, mt90, ea660.", "--frame", "round")]
    [InlineData("Invalid --device: ct40, tc, tc57, slim, generic, tablet8, tablet10, ct47, memor11, tc26, mt90, ea660.", "--device", "phone")]
    [InlineData("Invalid --session: persistent or temporary.", "--session", "private")]
    [InlineData("Unknown option: --zoom", "--zoom")]
    [InlineData("Unknown option: -x", "-x")]
    [InlineData("Expected at most one absolute HTTP(S) URL with no embedded credentials.", "https://user:pw@example.com/")]
    [InlineData("Expected at most one absolute HTTP(S) URL with no embedded credentials.", "https://a.example/", "https://b.example/")]
    [InlineData("--reset-session is only supported with a persistent session.", "--reset-session", "--session", "temporary")]
    [InlineData("--restore-last cannot be combined with display parameters.", "--portrait", "--restore-last")]
    public void InvalidArgumentsAreRejected(string expected, params string[] args)
    {
        Assert.False(ViewerOptions.TryParse(args, out var options, out var error, out _, out _));
        Assert.Equal(expected, error);
        Assert.Null(options);
    }

    [Fact]
    public void TryParseUrlAcceptsOnlyHttpUrlsWithAHostAndNoCredentials()
    {
        // Surrounding whitespace is trimmed before the URL is checked.
        Assert.True(ViewerOptions.TryParseUrl("  http://shop.example/cart  ", out var url));
        Assert.Equal(new Uri("http://shop.example/cart"), url);
        // Null, blank, scheme-less, non-HTTP and credential-bearing texts all fail, and url is set
        // to null.
        foreach (var text in new[] { null, " ", "shop.example", "ftp://shop.example/", "https://me@shop.example/" })
        {
            Assert.False(ViewerOptions.TryParseUrl(text, out url));
            Assert.Null(url);
        }
    }
}
