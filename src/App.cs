/*
 * Runs the viewer's startup: it sets up console output, parses the arguments, and exits with code
 * 2 on bad arguments or with code 0 after showing help or version. Otherwise it swaps in a saved
 * URL when the default URL was used, may overlay saved visual preferences, and opens the main
 * window, exiting with code 1 if that throws. Messages go to the console when one exists, else to
 * message boxes.
 */
using System;
using System.Windows;

namespace LordaRen;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var hasConsole = StandardOutput.Initialize();
        if (hasConsole)
        {
            Console.WriteLine(StartupMessages.Attribution);
            Console.WriteLine();
        }

        // When parsing fails, error holds the reason. The help and version flags are only read
        // after a successful parse.
        if (!ViewerOptions.TryParse(e.Args, out var options,
                out var error, out var help, out var version))
        {
            if (hasConsole)
            {
                Console.Error.WriteLine("ERROR: " + error);
                Console.WriteLine(ViewerOptions.HelpText);
            }
            else
            {
                MessageBox.Show(error + "\n\n" + ViewerOptions.HelpText,
                    "Invalid arguments", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Shutdown(2);
            return;
        }

        // Help wins over version when both flags are set.
        if (help || version)
        {
            var text = help
                ? ViewerOptions.HelpText
                : $"{StartupMessages.ViewerName} {ViewerOptions.Version}";
            if (hasConsole)
                Console.WriteLine(text);
            else
                MessageBox.Show(text, StartupMessages.ViewerName,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown(0);
            return;
        }

        var startupFallback = false;
        // A saved URL replaces the default URL. Only when none is saved does the window start in
        // fallback, so an explicit URL never triggers it.
        if (options.UsedDefaultUrl)
        {
            var savedUrl = UrlSettings.ReadSavedUrl();
            if (savedUrl is not null)
            {
                options = options with { Url = savedUrl };
            }
            else
            {
                // Nothing saved: keep the default URL and start in the fallback.
                startupFallback = true;
                if (hasConsole)
                    Console.WriteLine(StartupMessages.DefaultUrlNotice);
            }
        }

        // Saved preferences overwrite every visual setting from the command line, including ones
        // given explicitly. A null result leaves the parsed values as they are.
        if (options.RestoreLast)
        {
            var preferences = ViewerPreferences.Read();
            if (preferences is not null)
            {
                options = options with
                {
                    ScreenWidth = preferences.Width,
                    ScreenHeight = preferences.Height,
                    Frame = preferences.Frame,
                    Scale = preferences.Scale,
                    Resizable = preferences.Resizable,
                    FitScreen = preferences.FitScreen,
                    Landscape = preferences.Landscape
                };
            }
            else if (hasConsole)
            {
                Console.WriteLine("No valid saved visual preferences; using defaults.");
            }
        }

        try
        {
            var window = new MainWindow(options, startupFallback);
            // This registers the window as the application's main window before it is shown.
            MainWindow = window;
            window.Show();
        }
        catch (Exception exception)
        {
            if (hasConsole)
                Console.Error.WriteLine("Startup failed: " + exception.GetType().Name);
            MessageBox.Show("Viewer failed to open. " + exception.Message,
                StartupMessages.ViewerName, MessageBoxButton.OK, MessageBoxImage.Error);
            // Exit code 1 keeps startup failures apart from argument errors, which use code 2.
            Shutdown(1);
        }
    }
}
