using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace LordaRen;

/// <summary>
/// Temporary discards browsing data when the viewer closes; Persistent keeps it between runs.
/// </summary>
public enum ViewerSession
{
    Persistent,
    Temporary
}
