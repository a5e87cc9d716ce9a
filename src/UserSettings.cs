using Godot;

public class UserSettings {
    private static readonly string filePath = "user://settings.cfg";
    
    private ConfigFile config = new ConfigFile();
    /// <summary>
    /// -1 is the default used when no saved language exists.
    /// </summary>
    private int languageId = -1;
    private bool soundEnabled = true;
    private bool valuesFetched;
    
    
    public int GetLanguageId() {
        LoadFileIfNeeded();
        return languageId;
    }
    
    public bool IsSoundEnabled() {
        LoadFileIfNeeded();
        return soundEnabled;
    }

    public void SetLanguageId(int value) {
        LoadFileIfNeeded();
        languageId = value;
    }

    public void SetSoundEnabled(bool value) {
        LoadFileIfNeeded();
        soundEnabled = value;
    }
    
    public void FlushToFile() {
        config.SetValue("settings", "language_index", languageId);
        config.SetValue("settings", "sound_enabled", soundEnabled);
        config.Save(filePath);
    }
    
    private void LoadFileIfNeeded() {
        if (valuesFetched) {
            return;
        }
        Error error = config.Load(filePath);
        // If loading fails, for example because the file does not exist yet, valuesFetched stays
        // false and the next access tries again.
        if (error != Error.Ok) {
            return;
        }
        // A missing key falls back to the same defaults as the fields.
        languageId = (int) config.GetValue("settings","language_index", -1);
        soundEnabled = (bool) config.GetValue("settings","sound_enabled", true);
        valuesFetched = true;
    }
}
