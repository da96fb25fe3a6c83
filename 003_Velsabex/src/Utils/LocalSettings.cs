using Newtonsoft.Json;

namespace Velsabex.Utils;

/// <summary>
/// The settings of this workstation, kept per user in settings.json in the user's data folder.
/// </summary>
public class LocalSettings
{
    private static LocalSettings? _instance;

    public string ConnectionString { get; set; } = "";

    /// <summary>Root of the file store.</summary>
    public string PathToFiles { get; set; } = "";

    public bool ShowSmallIcons { get; set; }

    /// <summary>Opens the signing station when the main window loads.</summary>
    public bool SignStation { get; set; }

    public bool ShowCreated { get; set; }

    public bool ShowCreatedBy { get; set; }

    public static string FilePath => Path.Combine(Exts.GetAppDataFolder("Velsabex"), "settings.json");

    public static LocalSettings Instance()
    {
        return _instance ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<LocalSettings>(File.ReadAllText(FilePath)) ?? new LocalSettings()
            : new LocalSettings();
    }
}
