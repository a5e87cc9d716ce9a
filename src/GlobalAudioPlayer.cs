using Godot;

public class GlobalAudioPlayer : Node2D
{
    AudioStreamPlayer audioPlayer;
    AudioStreamPlayer backgroundMusicPlayer;

    public override void _Ready()
    {
        audioPlayer = GetNode<AudioStreamPlayer>("AudioPlayer");
        backgroundMusicPlayer = GetNode<AudioStreamPlayer>("BackgroundMusicPlayer");
        InvalidateSoundSetting();
    }

    public static GlobalAudioPlayer GetPlayer(Node node)
    {
        // The absolute path lets any node in the tree use this, provided the player is placed
        // directly under the root with that name.
        return node.GetNode<GlobalAudioPlayer>("/root/GlobalAudioPlayer");
    }

    public AudioStreamPlayer GetAudioStreamPlayer()
    {
        return audioPlayer;
    }

    public void PlayAudio(string soundName)
    {
        // Both PlayAudio methods share one player, so a new sound takes over from the previous
        // one.
        audioPlayer.Stream = (AudioStream)GD.Load("res://resources/sounds/" + soundName);
        audioPlayer.Play();
    }

    public void PlayAudioLocalized(string soundName)
    {
        LanguageInfo currLang = LanguageManager.GetCurrentLanguage();
        audioPlayer.Stream = (AudioStream)GD.Load("res://resources/sounds/" + currLang.GetLanguageCode() + "/" + soundName);

        audioPlayer.Play();
    }

    public void PlayBackgroundMusic()
    {
        // The music file is loaded on first use only, and later calls reuse it.
        if (backgroundMusicPlayer.Stream == null)
        {
            backgroundMusicPlayer.Stream = (AudioStream)GD.Load("res://resources/sounds/seagulls_bg.mp3");
        }
        // Skipping Play while already playing keeps repeated calls from restarting the music at 0.
        if (!backgroundMusicPlayer.Playing)
        {
            backgroundMusicPlayer.Play(0f);
        }
    }

    public void StopBackgroundMusic()
    {
        backgroundMusicPlayer.Stop();
    }

    public void InvalidateSoundSetting()
    {
        UserSettings userSettings = new UserSettings();
        // 0 dB leaves the volume unchanged and -80 dB is effectively silent; both players get the
        // same value.
        int volume = userSettings.IsSoundEnabled() ? 0 : -80;
        audioPlayer.VolumeDb = backgroundMusicPlayer.VolumeDb = volume;
    }
}
