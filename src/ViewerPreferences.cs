/*
 * Saves viewer size, device frame, scale and window flags as JSON in the user's local application
 * data folder. Read returns null for anything unusable, and Write creates the folder and then
 * overwrites the file.
 */
namespace LordaRen;

public sealed record ViewerPreferences(
    int Width,
    int Height,
    DeviceFrame Frame,
    double Scale,
    bool Resizable,
    bool FitScreen,
    bool Landscape = false)
{
    public static string SettingsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "LordaRen",
        "visual-preferences.json");

    public static ViewerPreferences? Read()
    {
        try
        {
            if (!File.Exists(SettingsPath)) return null;

            var saved = System.Text.Json.JsonSerializer.Deserialize<ViewerPreferences>(File.ReadAllText(SettingsPath));
            // Rejects out-of-range values: a saved Width of 200 or a Scale of 3 yields null, and
            // so does a Frame number that matches no enum member.
            return saved is { Width: >= 240 and <= 1_440, Height: >= 320 and <= 2_560, Scale: >= 0.5 and <= 2, } &&
                   Enum.IsDefined(saved.Frame)
                ? saved
                : null;
        }
        catch (Exception)
        {
            // A file that can't be read or holds malformed JSON gives null instead of an
            // exception.
            return null;
        }
    }

    public static void Write(ViewerPreferences preferences)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(
            SettingsPath,
            System.Text.Json.JsonSerializer.Serialize(preferences, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
    }
}

public enum DeviceFrame
{
    Vector,
    Rugged,
    Tc,
    Slim,
    Tablet8,
    Tablet10,
    Ct47,
    Memor11,
    Tc26,
    Mt90,
    Ea660
}
