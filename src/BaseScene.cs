using Godot;

public class BaseScene : Node2D
{
    /// <summary>
    /// This initialiser runs when the node is constructed, before _Ready.
    /// </summary>
    private SceneManager sceneManager = SceneManager.GetSceneManager();

    public override void _Ready()
    {
        // A subclass that overrides _Ready must call base._Ready, or its scene never gets onto the
        // back stack.
        sceneManager.PushScene(Filename);
    }

    protected void OpenNewScene(string sceneName)
    {
        PlayAudio("click.mp3");
        GetTree().ChangeScene("res://classes/scenes/" + sceneName);
    }

    protected void OpenGameScene(uint gameType)
    {
        // The static shared info must be set before the scene changes, so GameChooseScene can read
        // the type once it loads.
        GameChooseScene.SharedInfo.gameType = gameType;
        OpenNewScene("gameChoose/GameChooseScene.tscn");
    }

    protected GlobalAudioPlayer GetAudioPlayer()
    {
        return GetNode<GlobalAudioPlayer>("/root/GlobalAudioPlayer");
    }

    protected void PlayAudio(string soundName)
    {
        GetNode<GlobalAudioPlayer>("/root/GlobalAudioPlayer").PlayAudio(soundName);
    }

    protected void PlayAudioLocalized(string soundName)
    {
        GetNode<GlobalAudioPlayer>("/root/GlobalAudioPlayer").PlayAudioLocalized(soundName);
    }

    protected void PlayAudio(AudioStreamPlayer audioPlayer, string soundName)
    {
        audioPlayer.Stream = GD.Load<AudioStream>("res://resources/sounds/" + soundName);
        audioPlayer.Play(0);
    }

    protected void PlayAudioLocalized(AudioStreamPlayer audioPlayer, string soundName)
    {
        audioPlayer.Stream = GD.Load<AudioStream>("res://resources/sounds/" + LanguageManager.GetCurrentLanguage().GetLanguageCode() + "/" + soundName);
        audioPlayer.Play(0);
    }

    protected IGameItem GetItemAtPosition(Control container, Vector2 position)
    {
        return Utils.GetItemAtPosition(container, position);
    }

    public override void _Input(InputEvent inputEvent)
    {
        if (Input.IsActionJustPressed("ui_cancel"))
        {
            CloseScene();
        }
    }

    public override void _Notification(int what)
    {
        if (what == NotificationWmGoBackRequest)
        {
            CloseScene();
        }
        else
        {
            base._Notification(what);
        }
    }

    public virtual void CloseScene()
    {
        PlayAudio("click.mp3");

        string sceneName = sceneManager.PopScene(Filename);
        // A null or empty name means there is nothing to go back to, so the current scene stays
        // open.
        if (!string.IsNullOrEmpty(sceneName))
        {
            GetTree().ChangeScene(sceneName);
        }
    }
}
