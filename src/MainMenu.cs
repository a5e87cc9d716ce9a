/*
 * Drives the main menu scene: it does one-time process setup, looks up nodes under GuiLayer, wires
 * each button to a handler that opens another scene, registers indicator destinations and starts
 * three timers. SetupButtons must run before SetupIndicator and SetupTimers, because both use the
 * button fields it fills. Static flags outlive each menu instance, so global setup and the game
 * hints happen once per process rather than every time the menu is shown. The hint timer steps
 * through a short sequence: a spoken prompt first, then indicator hints every three seconds until
 * the indicator has nothing left to show.
 */
using Godot;

public class MainMenu : BaseScene
{
    /// <summary>
    /// Each menu instance creates its own settings object; the sound flag and language id are read
    /// from it, and sound changes are written back to file through it.
    /// </summary>
    private UserSettings userSettings = new UserSettings();

    /// <summary>
    /// Static, so once the first menu instance has run RunOnce, later instances skip the global
    /// setup.
    /// </summary>
    private static bool firstTimeRun = true;
    /// <summary>
    /// Static: after the hint sequence finishes, ShowMenuHints returns at once for every later menu
    /// instance in this process.
    /// </summary>
    private static bool gamesHintShowed = false;

    private CanvasLayer guiLayer;

    private Godot.Timer cloudTimer;
    private LighthouseButton lighthouseButton;
    private TruckButton shapeMatchingButton;
    private CraneButton puzzleButton;
    private TextureButton coloringButton;
    private TextureButton findOnMapButton;

    private ProtectionPanel protectionPanel;
    private Indicator indicator;
    private Godot.Timer hintTimer;
    /// <summary>
    /// Per-instance step flag for ShowMenuHints; false means the spoken prompt has not yet played
    /// in this menu instance.
    /// </summary>
    private bool playSoundBeforeHints = false;

    public override void _Ready()
    {
        base._Ready();
        // RunOnce comes before the setup calls, so definitions and the stored language are loaded
        // before the buttons, indicator and timers are prepared.
        RunOnce();

        guiLayer = GetNode<CanvasLayer>("GuiLayer");
        SetupButtons();
        SetupIndicator();
        SetupTimers();
    }

    private void SetupButtons()
    {
        lighthouseButton = guiLayer.GetNode<LighthouseButton>("Island/LighthouseButton");
        lighthouseButton.Connect("pressed", this, nameof(OnOpenLighthouse));

        shapeMatchingButton = guiLayer.GetNode<TruckButton>("Island/ShapeMatchingButton");
        shapeMatchingButton.Connect("pressed", this, nameof(OnStartShapeMatchingGame));

        puzzleButton = guiLayer.GetNode<CraneButton>("Island/PuzzleButton");
        puzzleButton.Connect("pressed", this, nameof(OnStartPuzzleGame));

        coloringButton = guiLayer.GetNode<TextureButton>("Island/ColoringButton");
        coloringButton.Connect("pressed", this, nameof(OnStartColoringGame));

        findOnMapButton = guiLayer.GetNode<TextureButton>("Island/FindOnMapButton");
        findOnMapButton.Connect("pressed", this, nameof(OnStarFindOnMapGame));

        TextureButton viewMapButton = guiLayer.GetNode<TextureButton>("ViewWorldButton");
        viewMapButton.Connect("pressed", this, nameof(OnViewWorld));

        TextureButton badgesButton = guiLayer.GetNode<TextureButton>("Island/BadgesButton");
        badgesButton.Connect("pressed", this, nameof(OnBadgesButtonClick));

        TextureButton curiositiesButton = guiLayer.GetNode<TextureButton>("Island/CuriositiesButton");
        curiositiesButton.Connect("pressed", this, nameof(OnCuriositiesButtonClick));

        TextureButton travelButton = guiLayer.GetNode<TextureButton>("Island/TravelButton");
        travelButton.Connect("pressed", this, nameof(OnStarTravelGame));

        TextureButton forParentsButton = guiLayer.GetNode<TextureButton>("ForParentsButton");
        forParentsButton.Connect("pressed", this, nameof(OnForParents));

        protectionPanel = guiLayer.GetNode<ProtectionPanel>("ProtectionPanel");
        // The parents button only opens the protection panel; the parents menu scene opens when
        // the panel emits this signal.
        protectionPanel.Connect(nameof(ProtectionPanel.ParentProtectionPassedOkSignal), this, nameof(OpenMenuForParents));

        TextureButton soundButton = guiLayer.GetNode<TextureButton>("SoundPlate/SoundButton");
        soundButton.Connect("toggled", this, nameof(SoundButtonToggled));
        // A pressed toggle means sound off, so it starts as the inverse of the stored flag.
        // SetPressedNoSignal keeps SoundButtonToggled from firing, which would otherwise rewrite
        // the settings file during setup.
        soundButton.SetPressedNoSignal(!userSettings.IsSoundEnabled());

        // Background music starts one second after setup, through a tween callback.
        CreateTween().TweenCallback(this, nameof(StartBackgroundMusic)).SetDelay(1.0f);
    }

    private void StartBackgroundMusic()
    {
        GetAudioPlayer().PlayBackgroundMusic();
    }

    private void SoundButtonToggled(bool pressed)
    {
        // Pressed means muted, so the flag is inverted. The new value is flushed to file at once,
        // and the global player is told its sound setting is out of date.
        userSettings.SetSoundEnabled(!pressed);
        userSettings.FlushToFile();
        GlobalAudioPlayer.GetPlayer(this).InvalidateSoundSetting();
    }

    private void SetupIndicator()
    {
        indicator = guiLayer.GetNode<Indicator>("Indicator");
        // Five destinations, each pairing a button with an audio file name. ShowMenuHints drives
        // the indicator through them.
        indicator.AddDestination(puzzleButton, "puzzle_game.mp3");
        indicator.AddDestination(shapeMatchingButton, "shape_matching_game.mp3");
        indicator.AddDestination(coloringButton, "coloring_game.mp3");
        indicator.AddDestination(findOnMapButton, "find_game.mp3");
        indicator.AddDestination(lighthouseButton, "more_games.mp3");
    }

    private void SetupTimers()
    {
        cloudTimer = GetNode<Godot.Timer>("CloudTimer");
        // The first cloud spawns after 40 seconds. CloudTimerTimeout then randomizes WaitTime, so
        // later intervals fall between 30 and 80 seconds.
        cloudTimer.WaitTime = 40;
        cloudTimer.Connect("timeout", this, nameof(CloudTimerTimeout));
        cloudTimer.Start();

        Godot.Timer animationTimer = GetNode<Godot.Timer>("AnimationTimer");
        animationTimer.WaitTime = 0.5f;
        // One-shot: the intro animations run once, half a second after the scene is ready.
        animationTimer.OneShot = true;
        animationTimer.Connect("timeout", this, nameof(SetupMenuAnimations));
        animationTimer.Start();

        hintTimer = GetNode<Godot.Timer>("HintTimer");
        // Hints start 30 seconds after the menu opens. ShowMenuHints then restarts the timer at 3
        // seconds between steps.
        hintTimer.WaitTime = 30;
        hintTimer.Connect("timeout", this, nameof(ShowMenuHints));
        hintTimer.Start();
    }

    private void CloudTimerTimeout()
    {
        // Each timeout spawns a cloud at x = -400 and a random y of 85–170. Its size is scaled by
        // 0.5–2, its move offset is 3000 and its animation time is 200–300.
        Cloud cloud = GD.Load<PackedScene>("res://classes/menu/Cloud.tscn").Instance() as Cloud;
        guiLayer.AddChild(cloud);
        cloud.RectPosition = new Vector2(-400, RandomHelper.RandomFloat(85, 170));
        cloud.RectSize *= RandomHelper.RandomFloat(0.5f, 2f);
        cloud.moveOffsetX = 3000;
        cloud.animationTime = 200 + RandomHelper.RandomFloat(0, 100);
        cloud.RunAnimation();
        cloudTimer.WaitTime = 30 + RandomHelper.RandomFloat(0, 50);
    }

    private void SetupMenuAnimations()
    {
        guiLayer.GetNode<AppLogo>("AppLogo").RunAnimation();
        lighthouseButton.RunAnimation();
        shapeMatchingButton.RunAnimation();
        puzzleButton.RunAnimation();

        guiLayer.GetNode<Cloud>("Cloud1").RunAnimation();
        guiLayer.GetNode<Cloud>("Cloud2").RunAnimation();
        guiLayer.GetNode<Cloud>("Cloud3").RunAnimation();
    }

    private void ShowMenuHints()
    {
        if (gamesHintShowed)
        {
            return;
        }

        // First step: play the prompt and restart the timer. Start(3) also sets WaitTime to 3, so
        // the following indicator steps come every 3 seconds.
        if (!playSoundBeforeHints)
        {
            PlayAudioLocalized("choose_game.mp3");
            hintTimer.Start(3);
            playSoundBeforeHints = true;
            return;
        }

        // While the indicator reports it can show a destination, each timeout shows it again. When
        // nothing is left, the timer stops, the indicator hides and the static flag ends hints for
        // the process.
        if (indicator.CanShowDestination())
        {
            indicator.ShowIndicator();
            hintTimer.Start(3);
        }
        else
        {
            hintTimer.Stop();
            indicator.HideIndicator();
            gamesHintShowed = true;
        }
    }

    private void RunOnce()
    {
        if (!firstTimeRun)
        {
            return;
        }
        // Cleared before the setup calls, so no later instance repeats them.
        firstTimeRun = false;

        GD.Randomize();
        DefinitionManager.InitializeDefinitions();
        LoadLanguageFromFile();
    }

    private void LoadLanguageFromFile()
    {
        LanguageManager.ChangeLanguage(userSettings.GetLanguageId());
    }

    public void OnOpenLighthouse() => OpenNewScene("LighthouseMenu.tscn");
    public void OnStartShapeMatchingGame() => OpenGameScene(3u);
    public void OnStarTravelGame() => OpenNewScene("travelGame/TravelGameScene.tscn");
    public void OnStartPuzzleGame() => OpenNewScene("puzzle/PuzzleGalleryScene.tscn");
    public void OnStartColoringGame() => OpenNewScene("coloringGame/ColoringGalleryScene.tscn");
    public void OnStarFindOnMapGame() => OpenGameScene(6u);
    public void OnViewWorld() => OpenNewScene("viewMap/ViewMapScene.tscn");
    public void OnCuriositiesButtonClick() => OpenNewScene("CuriositiesScene.tscn");
    public void OnBadgesButtonClick() => OpenNewScene("badges/BadgesScene.tscn");
    /// <summary>
    /// Opens the protection panel instead of the parents menu itself.
    /// </summary>
    public void OnForParents() => protectionPanel.OpenPanel();

    public void OpenMenuForParents()
    {
        OpenNewScene("ForParentsMenu.tscn");
    }

    public override void CloseScene()
    {
        // A close request first dismisses an open protection panel. Only when the panel is hidden
        // does it send the scene tree the quit-request notification.
        if (protectionPanel.Visible)
        {
            protectionPanel.Visible = false;
        }
        else
        {
            GetTree().Notification(MainLoop.NotificationWmQuitRequest);
        }
    }
}
