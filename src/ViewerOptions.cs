/*
 * Turns the viewer's command-line arguments into an immutable ViewerOptions record, or into an
 * error message, a help request or a version request. TryParse walks the arguments once and fills
 * local defaults. It checks each value as it goes and records each option, or the group that
 * option belongs to, so that repeats and contradictory pairs are rejected. After the loop it
 * applies cross-option rules, then fills in sizing from a device preset and, for landscape, swaps
 * the dimensions. TryParseUrl applies similar URL checks to a single string, but trims it first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LordaRen;

/// <summary>
/// Landscape is the only member with a default, so callers may omit it. In that case the viewer is
/// portrait.
/// </summary>
public sealed record ViewerOptions(
    Uri Url,
    int ScreenWidth,
    int ScreenHeight,
    DeviceFrame Frame,
    double Scale,
    bool Resizable,
    bool UsedDefaultUrl,
    bool FitScreen,
    bool LogEnabled,
    string? LogFile,
    ViewerSession Session,
    bool ResetSession,
    bool Remember,
    bool RestoreLast,
    bool Landscape = false)
{
    public const string Version = "1.7.0";
    public const int DefaultWidth = 354;
    public const int DefaultHeight = 636;
    /// <summary>
    /// Used when no positional URL is given. UsedDefaultUrl is then true, which lets callers tell
    /// an explicit URL apart from this fallback.
    /// </summary>
    public static readonly Uri DefaultUrl = new("https://mobile-start.example/");

    /// <summary>
    /// Keys are matched case-insensitively, so "--device CT40" finds "ct40". Sizes are portrait;
    /// TryParse swaps them for landscape. Some keys are aliases with identical values, such as
    /// tc/tc57 and slim/generic.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, (DeviceFrame Frame, int Width, int Height)> Presets =
        new Dictionary<string, (DeviceFrame, int, int)>(StringComparer.OrdinalIgnoreCase)
        {
            ["ct40"] = (DeviceFrame.Rugged, 360, 640),
            ["tc"] = (DeviceFrame.Tc, 360, 720),
            ["tc57"] = (DeviceFrame.Tc, 360, 720),
            ["slim"] = (DeviceFrame.Slim, 393, 852),
            ["generic"] = (DeviceFrame.Slim, 393, 852),
            ["tablet8"] = (DeviceFrame.Tablet8, 600, 960),
            ["tablet10"] = (DeviceFrame.Tablet10, 800, 1280),
            ["ct47"] = (DeviceFrame.Ct47, 360, 715),
            ["memor11"] = (DeviceFrame.Memor11, 360, 706),
            ["tc26"] = (DeviceFrame.Tc26, 360, 634),
            ["mt90"] = (DeviceFrame.Mt90, 360, 643),
            ["ea660"] = (DeviceFrame.Ea660, 360, 721)
        };

    /// <summary>
    /// A raw interpolated string, so only {Version} is substituted and the rest is printed as
    /// written.
    /// </summary>
    public static string HelpText => $"""
LANVEVIO MOBILE VIEWER v{Version} - HELP
Usage: LordaRen.exe [HTTPS-or-HTTP-URL] [options]
Default URL: https://mobile-start.example/

Display:
  --screen WIDTHxHEIGHT       Browser viewport, WPF DIPs (240-1440 x 320-2560)
  --device ct40|tc|tc57|slim|generic|tablet8|tablet10
           ct47|tc26|memor11|mt90|ea660   (product-photo frames)
                             Frame + default device viewport
  --frame vector|rugged|tc|slim|tablet8|tablet10|ct47|tc26|memor11|mt90|ea660
                             Select a visual device frame
  --landscape | --portrait   Turn the device sideways (default portrait).
                             Presets swap width/height; --screen is used as given.
  --scale 0.50..2.00         Requested visual scale (default 1.0)
  --fit-screen               Fit handset into available desktop area (default)
  --no-fit-screen            Use requested scale even if off-screen
  --resizable | --fixed-size Enable/disable resize grip

Sessions / diagnostics:
  --session persistent|temporary    Reuse or isolate browser data
  --temporary-session        Alias for --session temporary
  --reset-session            Clear persistent browser data before navigation
  --log                      Write privacy-conscious diagnostic log
  --log-file PATH            Enable logging at the supplied destination
  --remember                 Save visual settings when viewer closes
  --restore-last             Use saved visual settings (not with display flags)
  --version                  Print version and exit
  --help, -h, /?             Print help and exit

Keyboard (when viewer is open):
  F1 Help  F2 Viewport diagnostics  F5 Reload  Ctrl+Home Start URL  Ctrl+L Change URL
  Alt+Left Back  Alt+Right Forward  Ctrl+Shift+S Save browser screenshot
  F3 Choose device (or the ▾ button / right-click the frame)  F4 Rotate
  Esc Close overlay  Alt+F4 Exit

Examples:
  LordaRen.exe --device ct40 --fit-screen
  LordaRen.exe --device ct40 --landscape
  LordaRen.exe --device tablet10 --landscape
  LordaRen.exe "https://example.com/" --frame rugged --screen 360x640
  LordaRen.exe --temporary-session --log --device tc
  LordaRen.exe --restore-last --remember

Device frames are illustrative, not hardware/Android emulation. The viewport
uses WPF device-independent pixels and can differ from Android CSS pixels.
Quotes are required around URLs with shell special characters such as '&'.
""";

    public static bool TryParseUrl(string? text, out Uri? url)
    {
        url = null;
        return !string.IsNullOrWhiteSpace(text)
               && Uri.TryCreate(text.Trim(), UriKind.Absolute, out var parsed)
               && parsed.Scheme is "http" or "https"
               && !string.IsNullOrEmpty(parsed.Host)
               && parsed.UserInfo.Length == 0
               && ((url = parsed) == parsed);
    }

    /// <summary>
    /// Returns true with options still null when help or version is requested, so callers must
    /// check showHelp and showVersion before using options. On false, error holds a message meant
    /// for the user.
    /// </summary>
    public static bool TryParse(string[] args, out ViewerOptions? options, out string error,
                                out bool showHelp, out bool showVersion)
    {
        options = null; error = string.Empty; showHelp = false; showVersion = false;
        // Help is looked for anywhere in args before any validation, so "--bogus --help" still
        // shows help. Help also wins over --version.
        if (args.Any(a => a.Equals("--help", StringComparison.OrdinalIgnoreCase) || a.Equals("-h", StringComparison.OrdinalIgnoreCase) || a == "/?"))
        {
            showHelp = true;
            return true;
        }

        if (args.Any(a => a.Equals("--version", StringComparison.OrdinalIgnoreCase)))
        {
            showVersion = true;
            return true;
        }

        Uri? requestedUrl = null;
        var width = DefaultWidth;
        var height = DefaultHeight;
        var scale = 1.0;
        var resizable = true;
        var fitScreen = true;
        var logEnabled = false;
        string? logFile = null;
        var session = ViewerSession.Persistent;
        DeviceFrame? frame = null;
        string? preset = null;
        var explicitScreen = false;
        var landscape = false;
        // Holds option names, or a shared group name for mutually exclusive pairs. Later it serves
        // the --restore-last conflict check.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var remember = false;
        var restore = false;
        var reset = false;

        for (var i = 0; i < args.Length; i++)
        {
            var raw = args[i];
            var key = raw.ToLowerInvariant();
            string? option = null;
            string? value = null;
            if (raw.StartsWith("--", StringComparison.Ordinal))
            {
                // Only the first '=' splits the argument, so "--log-file=a=b" gives the value
                // "a=b". equals > 0 also rules out an argument that starts with '='.
                var equals = raw.IndexOf('=');
                option = equals > 0 ? raw[..equals].ToLowerInvariant() : key;
                value = equals > 0 ? raw[(equals + 1)..] : null;
                // Paired options map to one key, so "--landscape --portrait" or "--fit-screen
                // --no-fit-screen" fails as a conflict, just like a plain repeat. Unknown options
                // are added here too, so a repeated unknown option is reported as a duplicate
                // before it reaches default.
                if (!seen.Add(option is "--resizable" or "--fixed-size" ? "resize" : option is "--fit-screen" or "--no-fit-screen" ? "fit" : option is "--temporary-session" or "--session" ? "session" : option is "--landscape" or "--portrait" ? "orientation" : option))
                {
                    error = $"Duplicate/conflicting option: {option}";
                    return false;
                }
                switch (option)
                {
                    case "--resizable": resizable = true; continue;
                    case "--fixed-size": resizable = false; continue;
                    case "--fit-screen": fitScreen = true; continue;
                    case "--no-fit-screen": fitScreen = false; continue;
                    case "--temporary-session": session = ViewerSession.Temporary; continue;
                    case "--reset-session": reset = true; continue;
                    case "--remember": remember = true; continue;
                    case "--restore-last": restore = true; continue;
                    case "--log": logEnabled = true; continue;
                    case "--landscape": landscape = true; continue;
                    case "--portrait": landscape = false; continue;
                    // These options take a value either as "--opt=value" or as the following
                    // argument.
                    case "--log-file": case "--screen": case "--device": case "--frame": case "--scale": case "--session":
                        if (value is null)
                        {
                            // A following argument that starts with "--" counts as a missing value
                            // rather than being consumed. A single-dash argument such as "-1" is
                            // accepted here and left to the per-option checks.
                            if (i + 1 >= args.Length || args[++i].StartsWith("--", StringComparison.Ordinal)) { error = $"Missing value for {option}"; return false; }
                            value = args[i];
                        }
                        if (string.IsNullOrWhiteSpace(value)) { error = $"Empty value for {option}"; return false; }
                        switch (option)
                        {
                            case "--screen":
                                // "360x640" splits into "360" and "640". NumberStyles.None rejects
                                // signs, spaces and separators, and a third part such as
                                // "360x640x2" fails the length check.
                                var dimensions = value.Split(['x', 'X']);
                                if (dimensions.Length != 2 || !int.TryParse(dimensions[0], NumberStyles.None, CultureInfo.InvariantCulture, out width) ||
                                    !int.TryParse(dimensions[1], NumberStyles.None, CultureInfo.InvariantCulture, out height) || width is < 240 or > 1440 || height is < 320 or > 2560)
                                { error = "Invalid --screen; expected WIDTHxHEIGHT (240-1440 by 320-2560)."; return false; }
                                // Stops the preset size and the landscape swap from overriding the
                                // size the user typed.
                                explicitScreen = true;
                                continue;
                            case "--scale":
                                // NaN makes both range comparisons false, so the range test alone
                                // would let it through. That is why NaN is checked separately.
                                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out scale) || double.IsNaN(scale) || double.IsInfinity(scale) || scale is < 0.5 or > 2.0)
                                { error = "Invalid --scale; allowed 0.50-2.00."; return false; }
                                continue;
                            case "--frame":
                                // frame stays nullable so that after the loop, an unset frame can
                                // still be filled from a preset.
                                frame = value.ToLowerInvariant() switch { "vector" => DeviceFrame.Vector, "rugged" => DeviceFrame.Rugged, "tc" => DeviceFrame.Tc, "slim" => DeviceFrame.Slim, "tablet8" => DeviceFrame.Tablet8, "tablet10" => DeviceFrame.Tablet10, "ct47" => DeviceFrame.Ct47, "memor11" => DeviceFrame.Memor11, "tc26" => DeviceFrame.Tc26, "mt90" => DeviceFrame.Mt90, "ea660" => DeviceFrame.Ea660, _ => null };
                                if (frame is null) { error = "Invalid --frame: vector, rugged, tc, slim, tablet8, tablet10, ct47, memor11, tc26, mt90, ea660."; return false; }
                                continue;
                            case "--device":
                                // The value is stored as typed; the case-insensitive dictionary
                                // makes the later Presets[preset] lookup succeed whatever its
                                // casing.
                                if (!Presets.ContainsKey(value)) { error = "Invalid --device: ct40, tc, tc57, slim, generic, tablet8, tablet10, ct47, memor11, tc26, mt90, ea660."; return false; }
                                preset = value;
                                continue;
                            case "--session":
                                if (value.Equals("temporary", StringComparison.OrdinalIgnoreCase)) { session = ViewerSession.Temporary; continue; }
                                if (value.Equals("persistent", StringComparison.OrdinalIgnoreCase)) { session = ViewerSession.Persistent; continue; }
                                error = "Invalid --session: persistent or temporary."; return false;
                            case "--log-file":
                                // Giving a log path also turns logging on, without needing --log.
                                logEnabled = true;
                                logFile = value;
                                continue;
                        }
                        break;
                    default:
                        // Any other double-dash option is rejected.
                        error = $"Unknown option: {option}"; return false;
                }
            }
            else if (raw.StartsWith('-')) { error = $"Unknown option: {raw}"; return false; }
            else if (requestedUrl is not null || !Uri.TryCreate(raw, UriKind.Absolute, out var parsed) ||
                     parsed.Scheme is not "http" and not "https" || string.IsNullOrEmpty(parsed.Host) || parsed.UserInfo.Length > 0)
            { error = "Expected at most one absolute HTTP(S) URL with no embedded credentials."; return false; }
            else requestedUrl = parsed;
        }

        // This also catches "--session temporary" given together with --reset-session, not just
        // --temporary-session.
        if (reset && session == ViewerSession.Temporary)
        {
            error = "--reset-session is only supported with a persistent session.";
            return false;
        }
        // The group names "fit", "resize" and "orientation" cover both members of each pair.
        // Session and logging options remain allowed alongside --restore-last.
        if (restore && seen.Overlaps(new[] { "--screen", "--frame", "--device", "--scale", "fit", "resize", "orientation" }))
        {
            error = "--restore-last cannot be combined with display parameters.";
            return false;
        }
        // A preset fills only what was not given explicitly. For example, "--device tablet10
        // --frame rugged" gives the rugged frame at 800x1280.
        if (preset is not null)
        {
            var (presetFrame, presetWidth, presetHeight) = Presets[preset];
            frame ??= presetFrame;
            if (!explicitScreen) { width = presetWidth; height = presetHeight; }
        }
        // "--device tablet10 --landscape" becomes 1280x800. With no preset, the defaults 354x636
        // become 636x354. An explicit --screen is never swapped.
        if (landscape && !explicitScreen)
        {
            // A rotated phone/tablet is just the portrait display turned sideways.
            (width, height) = (height, width);
        }

        // With neither --frame nor --device, GetValueOrDefault yields the DeviceFrame enum's zero
        // value.
        options = new ViewerOptions(requestedUrl ?? DefaultUrl, width, height, frame.GetValueOrDefault(),
                                    scale, resizable, requestedUrl is null, fitScreen, logEnabled, logFile,
                                    session, reset, remember, restore, landscape);
        return true;
    }
}
