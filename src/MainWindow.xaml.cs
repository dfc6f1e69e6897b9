/*
 * Hosts a WebView2 browser inside a drawn or pictured device frame and sizes both so the page sees
 * the requested viewport in CSS pixels. ApplyLayout turns the current options into control sizes,
 * browser zoom and frame padding. The key handler, device menu and URL prompt replace the
 * immutable options with edited copies and then lay out again. OnLoaded creates the browser before
 * any key is handled. The overlay hides the browser while text or the URL prompt is shown. On
 * closing, preferences are saved and a temporary browser data folder is removed once the browser
 * process exits.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Web.WebView2.Core;

namespace LordaRen;

public partial class MainWindow : Window
{
    // Corner radius and thickness at scale 1, and colour, of the frames drawn in WPF; the
    // product-photo frames take the fallback size and their picture from Frames/.
    private static readonly Dictionary<DeviceFrame, (double Radius, double Thickness, Brush? Colour)> Bezels = new()
    {
        [DeviceFrame.Vector] = (36, 14, Brushes.Black),
        [DeviceFrame.Rugged] = (20, 30, Brushes.DarkSlateGray),
        [DeviceFrame.Tc] = (26, 22, Brushes.DimGray),
        [DeviceFrame.Slim] = (44, 10, Brushes.Black),
        [DeviceFrame.Tablet8] = (24, 26, Brushes.DimGray),
        [DeviceFrame.Tablet10] = (26, 30, Brushes.Black)
    };

    // Window margin, device button and allowance around the frame, kept free when fitting the screen.
    private const double Outside = 48;

    /// <summary>
    /// Replaced by with-copies on rotation, device choice and URL entry, never changed in place;
    /// layout, diagnostics and closing read the latest copy.
    /// </summary>
    private ViewerOptions options;
    private readonly DiagnosticLog? log;
    /// <summary>
    /// True when started without a start URL; cleared once a typed URL is accepted, which also
    /// re-enables Ctrl+Home.
    /// </summary>
    private bool startupFallback;
    /// <summary>
    /// Effective scale from the last ApplyLayout, below options.Scale when fitting the screen
    /// needed it.
    /// </summary>
    private double scale;
    /// <summary>
    /// Set only for a temporary session, and only after the browser has started, so OnClosing knows
    /// which data folder to delete.
    /// </summary>
    private CoreWebView2Environment? temporaryEnvironment;

    public MainWindow(ViewerOptions options, bool startupFallback)
    {
        InitializeComponent();
        this.options = options;
        this.startupFallback = startupFallback;
        // When logging is off this stays null, and every later log?.Write call does nothing.
        log = options.LogEnabled ? new DiagnosticLog(options.LogFile) : null;
        Title = StartupMessages.ViewerName;
        ResizeMode = options.Resizable ? ResizeMode.CanResizeWithGrip : ResizeMode.CanMinimize;
        // The menu items are generated from the preset names, so a clicked item's Header is a key
        // of Presets.
        Bezel.ContextMenu = new ContextMenu { ItemsSource = ViewerOptions.Presets.Keys, PlacementTarget = Bezel };
        Bezel.ContextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler((_, e) =>
            ChooseDevice((string)((MenuItem)e.OriginalSource).Header)));
        // Runs before the start line is logged, so the logged effective scale is already computed.
        ApplyLayout();
        log?.Write($"Started {StartupMessages.ViewerName} {ViewerOptions.Version}: viewport {options.ScreenWidth}x{options.ScreenHeight}, " +
                   $"frame {options.Frame}, scale {options.Scale:0.00} (effective {scale:0.00}), session {options.Session}");
    }

    private void ApplyLayout()
    {
        // Frames missing from Bezels, the picture frames, get radius 24, thickness 28 and no
        // colour.
        var (radius, thickness, colour) = Bezels.GetValueOrDefault(options.Frame, (24, 28, null));
        var work = SystemParameters.WorkArea;
        var chrome = SystemParameters.WindowNonClientFrameThickness;
        // Example: Vector frame (thickness 14), 636 high, work area 700 high, chrome 16 in total:
        // (700 - 16 - 48) / (636 + 28) = 636 / 664 ≈ 0.96, which is used if below options.Scale
        // and the width ratio.
        scale = options.FitScreen
            ? Math.Min(options.Scale, Math.Min(
                (work.Width - chrome.Left - chrome.Right - Outside) / (options.ScreenWidth + 2 * thickness),
                (work.Height - chrome.Top - chrome.Bottom - Outside) / (options.ScreenHeight + 2 * thickness)))
            : options.Scale;
        Screen.Width = options.ScreenWidth * scale;
        Screen.Height = options.ScreenHeight * scale;
        // The control is ScreenWidth × scale DIPs and the page is zoomed by the same factor, so
        // the page still lays out ScreenWidth CSS pixels wide.
        Browser.ZoomFactor = scale;
        Bezel.Padding = new Thickness(thickness * scale);
        Bezel.CornerRadius = new CornerRadius(radius * scale);
        // A null colour means a picture frame, loaded from the embedded Frames/ resource named
        // after the frame.
        Bezel.Background = colour ?? new ImageBrush(new BitmapImage(new Uri($"pack://application:,,,/Frames/{options.Frame}.png")));
        // Set again on every layout, because a user resize switches WPF windows to manual sizing
        // and the window would then keep its old size.
        SizeToContent = SizeToContent.WidthAndHeight;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var temporary = options.Session == ViewerSession.Temporary;
            // Temporary sessions get a fresh, uniquely named folder under the temp path.
            // Persistent ones share a WebView2 folder beside the settings file, so cookies and
            // storage survive restarts.
            var environment = await CoreWebView2Environment.CreateAsync(null, temporary
                ? Path.Combine(Path.GetTempPath(), "LordaRen-" + Guid.NewGuid().ToString("N"))
                : Path.Combine(Path.GetDirectoryName(ViewerPreferences.SettingsPath)!, "WebView2"));
            await Browser.EnsureCoreWebView2Async(environment);
            // Stored only after the browser has started with it, so a failed start never leaves a
            // folder marked for deletion.
            if (temporary) temporaryEnvironment = environment;
            // Clears the persistent profile's data before the first navigation.
            if (options.ResetSession) await Browser.CoreWebView2.Profile.ClearBrowsingDataAsync();
            Browser.CoreWebView2.ProcessFailed += (_, failure) => log?.Write("Browser process failed: " + failure.ProcessFailedKind);
        }
        catch (Exception exception)
        {
            log?.Write("Browser failed to start: " + exception.GetType().Name);
            MessageBox.Show("Viewer failed to open. " + exception.Message,
                StartupMessages.ViewerName, MessageBoxButton.OK, MessageBoxImage.Error);
            // Exit code 1 marks a failed start. Returning here leaves keys unhooked and no page
            // loaded.
            Application.Current.Shutdown(1);
            return;
        }

        // Hooked only now, because several shortcuts use CoreWebView2, which is null until the
        // browser has started.
        PreviewKeyDown += OnKeyDown;
        if (startupFallback)
            ShowUrlPrompt("No start URL is saved yet. Enter the URL to open; it is remembered for the next start.");
        else
            Browser.Source = options.Url;
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Assume handled. Only the default branch gives the key back to the browser.
        e.Handled = true;
        // With Alt held WPF reports Key.System and puts the real key in SystemKey, so Alt+Left and
        // Alt+Right need it. Modifiers must match exactly: Ctrl+Shift+L is not Ctrl+L.
        switch ((Keyboard.Modifiers, e.Key == Key.System ? e.SystemKey : e.Key))
        {
            case (ModifierKeys.None, Key.F1): ShowOverlay(ViewerOptions.HelpText); break;
            case (ModifierKeys.None, Key.F2): ShowDiagnostics(); break;
            case (ModifierKeys.None, Key.F3): OpenDeviceMenu(); break;
            case (ModifierKeys.None, Key.F4):
                // Rotation swaps the viewport sides and flips Landscape, so a later device choice
                // keeps the new orientation.
                options = options with { ScreenWidth = options.ScreenHeight, ScreenHeight = options.ScreenWidth, Landscape = !options.Landscape };
                ApplyLayout();
                break;
            case (ModifierKeys.None, Key.F5): Browser.Reload(); break;
            case (ModifierKeys.None, Key.Escape) when Overlay.IsVisible: CloseOverlay(); break;
            case (ModifierKeys.None, Key.Enter) when UrlBox.IsVisible: OpenTypedUrl(); break;
            // While startupFallback is set, options.Url was never entered by the user, so Home is
            // ignored.
            case (ModifierKeys.Control, Key.Home) when !startupFallback: Browser.Source = options.Url; break;
            case (ModifierKeys.Control, Key.L): ShowUrlPrompt("Enter a URL and press Enter; Esc cancels."); break;
            case (ModifierKeys.Alt, Key.Left) when Browser.CanGoBack: Browser.GoBack(); break;
            case (ModifierKeys.Alt, Key.Right) when Browser.CanGoForward: Browser.GoForward(); break;
            case (ModifierKeys.Control | ModifierKeys.Shift, Key.S): SaveScreenshot(); break;
            default: e.Handled = false; break;
        }
    }

    private void ShowOverlay(string text, bool prompt = false)
    {
        OverlayText.Text = text;
        UrlBox.Visibility = prompt ? Visibility.Visible : Visibility.Collapsed;
        // The hosted browser draws over WPF content, so it is hidden rather than covered.
        Browser.Visibility = Visibility.Hidden;
        Overlay.Visibility = Visibility.Visible;
        // With a prompt the URL box takes focus instead; see ShowUrlPrompt.
        if (!prompt) OverlayScroll.Focus();
    }

    private void CloseOverlay()
    {
        Overlay.Visibility = Visibility.Collapsed;
        Browser.Visibility = Visibility.Visible;
        Browser.Focus();
    }

    private void ShowUrlPrompt(string message)
    {
        ShowOverlay(message, prompt: true);
        // Prefills the current address, selected so typing replaces it. Before any navigation the
        // box is empty.
        UrlBox.Text = Browser.Source?.AbsoluteUri;
        UrlBox.SelectAll();
        UrlBox.Focus();
    }

    private void OpenTypedUrl()
    {
        // Rejected text keeps the prompt open with an error line; options and saved settings stay
        // unchanged.
        if (!ViewerOptions.TryParseUrl(UrlBox.Text, out var url))
        {
            OverlayText.Text = "Not an absolute http:// or https:// URL without user name or password.";
            return;
        }
        options = options with { Url = url! };
        startupFallback = false;
        // The accepted URL becomes the saved start URL and the Ctrl+Home target.
        UrlSettings.Save(url!);
        CloseOverlay();
        Browser.Source = url;
    }

    private async void ShowDiagnostics()
    {
        // The script result comes back JSON-encoded, so the string is quoted; the quotes are
        // trimmed below.
        var page = await Browser.ExecuteScriptAsync("innerWidth + ' x ' + innerHeight + ', devicePixelRatio ' + devicePixelRatio");
        ShowOverlay($"""
            Viewport diagnostics
            Requested viewport: {options.ScreenWidth} x {options.ScreenHeight} DIPs
            Scale: requested {options.Scale:0.00}, effective {scale:0.00}
            Frame: {options.Frame}, {(options.Landscape ? "landscape" : "portrait")}
            Browser control: {Browser.ActualWidth:0.#} x {Browser.ActualHeight:0.#} DIPs
            Monitor DPI scale: {VisualTreeHelper.GetDpi(this).DpiScaleX:0.##}
            Page: {page.Trim('"')}
            """);
    }

    private void OpenDeviceMenu(object? sender = null, RoutedEventArgs? e = null) => Bezel.ContextMenu.IsOpen = true;

    private void ChooseDevice(string name)
    {
        var (frame, width, height) = ViewerOptions.Presets[name];
        // Presets give portrait sides; in landscape they are swapped, so 800 × 1280 becomes 1280 ×
        // 800.
        options = options with
        {
            Frame = frame,
            ScreenWidth = options.Landscape ? height : width,
            ScreenHeight = options.Landscape ? width : height
        };
        ApplyLayout();
    }

    private async void SaveScreenshot()
    {
        // Named by local time to the second. Two captures in the same second share a name, and
        // File.Create overwrites the first.
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
            $"LordaRen-{DateTime.Now:yyyyMMdd-HHmmss}.png");
        // The file stays open until the capture has finished writing into it.
        using (var file = File.Create(path))
            await Browser.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, file);
        log?.Write("Screenshot saved", Browser.Source);
        ShowOverlay("Screenshot saved to " + path);
    }

    /// <summary>
    /// An address that is not an absolute URI is logged as null.
    /// </summary>
    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e) =>
        log?.Write("Navigation started", Uri.TryCreate(e.Uri, UriKind.Absolute, out var target) ? target : null);

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        // Shows only the host. With no source the title ends with an empty host.
        Title = $"{StartupMessages.ViewerName} - {Browser.Source?.Host}";
        log?.Write(e.IsSuccess ? "Navigation succeeded" : $"Navigation failed: {e.WebErrorStatus}, HTTP {e.HttpStatusCode}", Browser.Source);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // Preferences are written only when Remember is set; the URL is kept apart by UrlSettings.
        if (options.Remember)
            ViewerPreferences.Write(new ViewerPreferences(options.ScreenWidth, options.ScreenHeight, options.Frame,
                options.Scale, options.Resizable, options.FitScreen, options.Landscape));
        log?.Write("Viewer closed");
        if (temporaryEnvironment is { } environment)
        {
            // The temporary browser data can go only once the browser process has let it go.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            environment.BrowserProcessExited += (_, _) =>
            {
                // The folder can still be in use. A failed delete is ignored so shutdown still
                // happens.
                try { Directory.Delete(environment.UserDataFolder, true); }
                catch (IOException) { }
                Application.Current.Shutdown();
            };
        }
        // Disposing the browser ends its process, which raises BrowserProcessExited and so runs
        // the deletion above.
        Browser.Dispose();
    }
}
