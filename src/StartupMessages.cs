/*
 * Holds the viewer's display name and fixed start-up texts: an attribution line with the version,
 * and the notice used when no start URL is known.
 */
namespace LordaRen;

public static class StartupMessages
{
    public const string ViewerName = "LanveVio Mobile Viewer";

    public static string Attribution =>
        $"{ViewerName} {ViewerOptions.Version}. Device frames and model names are illustrative only " +
        "and belong to their respective owners.";

    public const string DefaultUrlNotice =
        "No URL given and none saved: starting with the URL prompt (Ctrl+L). " +
        "The URL entered there is remembered for the next start.";
}
