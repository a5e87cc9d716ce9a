/*
 * Drives the main menu, the parents' multiplication check, the lighthouse menu, the curiosities
 * browser and the badges scene through their buttons and signals. It then checks what the game
 * wrote to the shared Log (sound lines and requested scenes) along with node state. Each test
 * opens a scene with Open, fires signals directly and calls Run with a span in seconds, so timings
 * are asserted from both sides of a threshold. SoundLines and RequestedScene parse the whole Log
 * again on every read, so a count taken before a press is a snapshot to compare with a later
 * count. Tests that change static fields put them back in a finally block, because that state
 * lives beyond one scene.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Godot;
using Xunit;

/// <summary>The main menu, the parents' check, the lighthouse menu, curiosities and badges.</summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// Prefix that every matched sound line starts with; tests add a folder and file name after it,
    /// or filter sound lines by it, so a sound outside this folder is never counted.
    /// </summary>
    private const string Sounds = "[sound] res://resources/sounds/";

    /// <summary>
    /// Each Log line is trimmed before the prefix test, so indented lines still match; the array is
    /// rebuilt on each read, which is what lets a test compare counts taken before and after a
    /// press.
    /// </summary>
    private string[] SoundLines => Log.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(Sounds)).ToArray();

    /// <summary>The scene the game asked for last (the scene opened is played in its own area's tests).</summary>
    private string RequestedScene => Log.Split('\n').Select(l => l.Trim()).Last(l => l.StartsWith("[scene] ")).Substring(8);

    /// <summary>
    /// Emits pressed on the node at path, then runs frames/60 seconds; frames/60f is float
    /// division, so the default 1 runs one sixtieth of a second and 0 asks Run for no time at all,
    /// leaving only what the signal itself did to be checked.
    /// </summary>
    private T Press<T>(Node scene, string path, int frames = 1) where T : Node
    {
        var button = scene.GetNode<T>(path);
        button.EmitSignal("pressed");
        Run(frames / 60f);
        return button;
    }

    /// <summary>
    /// Music must be absent at 0.9 s and present at 1.1 s, which brackets the one-second start;
    /// each island button is then pressed on a freshly opened menu and must request its scene, set
    /// the game type and play one click.
    /// </summary>
    [Fact]
    public void MainMenuStartsMusicAfterOneSecondAndOpensEachButtonsScene()
    {
        var menu = Open<MainMenu>("MainMenu.tscn");
        Run(0.9f);
        Assert.DoesNotContain(Sounds + "seagulls_bg.mp3", Log);
        Run(0.2f);
        Assert.Contains(Sounds + "seagulls_bg.mp3", Log);

        // Each row holds the button path under GuiLayer, the scene path relative to Scenes, and
        // the gameType the press must leave in SharedInfo; a 0 there means the press must leave
        // gameType alone, since the loop resets it to 0 first.
        var buttons = new (string Button, string Scene, uint GameType)[]
        {
            ("Island/LighthouseButton", "LighthouseMenu.tscn", 0),
            ("Island/ShapeMatchingButton", "gameChoose/GameChooseScene.tscn", (uint)GameTypeEnum.shapeMatching),
            ("Island/FindOnMapButton", "gameChoose/GameChooseScene.tscn", (uint)GameTypeEnum.findOnMap),
            ("Island/PuzzleButton", "puzzle/PuzzleGalleryScene.tscn", 0),
            ("Island/ColoringButton", "coloringGame/ColoringGalleryScene.tscn", 0),
            ("ViewWorldButton", "viewMap/ViewMapScene.tscn", 0),
            ("Island/BadgesButton", "badges/BadgesScene.tscn", 0),
            ("Island/CuriositiesButton", "CuriositiesScene.tscn", 0),
            ("Island/TravelButton", "travelGame/TravelGameScene.tscn", 0),
        };
        foreach (var (button, scene, gameType) in buttons)
        {
            // Reset before each row so a game type left by the previous button cannot make a row
            // expecting 0 pass or fail by accident.
            GameChooseScene.SharedInfo.gameType = 0;
            menu = Open<MainMenu>("MainMenu.tscn");
            // The click count is taken after the menu opens, so any sound played while opening is
            // excluded and the press must add exactly one click.
            int clicks = SoundLines.Count(l => l.EndsWith("click.mp3"));
            // No time runs after the press, so the scene request and the click checked below must
            // follow from the signal alone.
            Press<TextureButton>(menu, "GuiLayer/" + button, 0);
            Assert.Equal(Scenes + scene, RequestedScene);
            Assert.Equal(gameType, GameChooseScene.SharedInfo.gameType);
            Assert.Equal(clicks + 1, SoundLines.Count(l => l.EndsWith("click.mp3")));
        }
    }

    [Fact]
    public void MainMenuSoundButtonIsSavedAndAppliedToBothPlayers()
    {
        var menu = Open<MainMenu>("MainMenu.tscn");
        // The sound setting is checked on the two players of the GlobalAudioPlayer node: the
        // effects player from GetAudioStreamPlayer and the music player found by name.
        var audio = tree.Root.GetNode<GlobalAudioPlayer>("GlobalAudioPlayer");
        var effects = audio.GetAudioStreamPlayer();
        var music = audio.GetNode<AudioStreamPlayer>("BackgroundMusicPlayer");
        var soundButton = menu.GetNode<TextureButton>("GuiLayer/SoundPlate/SoundButton");
        Assert.False(soundButton.Pressed);
        // With sound on, both players sit at 0 dB and the button is not pressed.
        Assert.Equal((0f, 0f), (effects.VolumeDb, music.VolumeDb));

        // toggled with true, meaning pressed, must turn sound off: the setting is saved as
        // disabled and both players drop to -80 dB.
        soundButton.EmitSignal("toggled", true);
        // A new UserSettings reads what was stored, so this shows the menu wrote the setting and
        // did not only hold it in memory.
        Assert.False(new UserSettings().IsSoundEnabled());
        Assert.Equal((-80f, -80f), (effects.VolumeDb, music.VolumeDb));

        // Reopened, the menu shows the saved setting; turned on again, both players are heard.
        menu = Open<MainMenu>("MainMenu.tscn");
        soundButton = menu.GetNode<TextureButton>("GuiLayer/SoundPlate/SoundButton");
        // Pressed on the reopened menu shows that the button state is taken from the saved
        // setting.
        Assert.True(soundButton.Pressed);
        soundButton.EmitSignal("toggled", false);
        Assert.True(new UserSettings().IsSoundEnabled());
        // Toggling back to false restores 0 dB on both players, which were the same objects all
        // along because GlobalAudioPlayer sits on the root.
        Assert.Equal((0f, 0f), (effects.VolumeDb, music.VolumeDb));
    }

    [Fact]
    public void MainMenuHintsWalkTheGameButtonsOncePerRunAndACloudComesAt40s()
    {
        var menu = Open<MainMenu>("MainMenu.tscn");
        var puzzleButton = menu.GetNode<Control>("GuiLayer/Island/PuzzleButton");
        // The puzzle button is placed at (100, 200) with size (40, 60), so its centre is (100 +
        // 20, 200 + 30) = (120, 230), the position the indicator must reach when the hint points
        // at it.
        puzzleButton.RectPosition = new Vector2(100, 200);
        puzzleButton.RectSize = new Vector2(40, 60);
        var indicator = menu.GetNode<Indicator>("GuiLayer/Indicator");
        var guiLayer = menu.GetNode<CanvasLayer>("GuiLayer");

        // 29.9 s and then 0.2 s bracket the first spoken hint at 30 s.
        Run(29.9f);
        Assert.DoesNotContain("choose_game", Log);
        Run(0.2f);
        Assert.EndsWith("en/choose_game.mp3", SoundLines.Last());
        // The indicator stays hidden while choose_game plays; 3.5 s later it shows on the puzzle
        // button, which is the first game hinted.
        Assert.False(indicator.Visible);
        Run(3.5f);
        Assert.True(indicator.Visible);
        Assert.Equal(new Vector2(120, 230), indicator.RectGlobalPosition);

        // Elapsed time is 29.9 + 0.2 + 3.5 + 6.2 = 39.8 s here and 40.2 s after the next Run,
        // bracketing the cloud that comes at 40 s.
        Run(6.2f);
        Assert.Empty(guiLayer.GetChildren().OfType<Cloud>());
        Run(0.4f);
        // Exactly one cloud is added under GuiLayer, starting just off the left edge, set to
        // travel 3000 and given an animation time in a range rather than one value.
        var cloud = Assert.Single(guiLayer.GetChildren().OfType<Cloud>());
        Assert.InRange(cloud.RectPosition.x, -400, -395);
        Assert.Equal(3000, cloud.moveOffsetX);
        Assert.InRange(cloud.animationTime, 200, 300);

        // By 50.2 s the walk is over and the indicator hidden; the spoken hints, taken from the en
        // folder, must come in exactly this order with no repeats.
        Run(10);
        Assert.False(indicator.Visible);
        // Only the text after the last slash is kept, so the comparison is on file names alone.
        var hints = SoundLines.Where(l => l.Contains("/en/")).Select(l => l.Substring(l.LastIndexOf('/') + 1));
        var expected = new[] { "choose_game.mp3", "puzzle_game.mp3", "shape_matching_game.mp3", "coloring_game.mp3", "find_game.mp3", "more_games.mp3" };
        Assert.Equal(expected, hints);

        // Once per run: a reopened menu says nothing more.
        Open<MainMenu>("MainMenu.tscn");
        // Fifty seconds on the reopened menu, well past the 30 s first hint, must leave the count
        // at the six hints of the first walk.
        Run(50);
        Assert.Equal(6, SoundLines.Count(l => l.Contains("/en/")));
    }

    [Fact]
    public void MainMenuParentsCheckOpensTheParentsMenuOnlyOnTheRightAnswerAndBackClosesItElseQuits()
    {
        var menu = Open<MainMenu>("MainMenu.tscn");
        var panel = menu.GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel");
        // The panel is hidden first so that the press can be seen to show it.
        panel.Visible = false;
        Press<TextureButton>(menu, "GuiLayer/ForParentsButton");
        Assert.True(panel.Visible);

        // A wrong answer keeps the panel open, and one frame later the main menu is still the
        // current scene.
        Answer(panel, false);
        Run(1f / 60);
        Assert.True(panel.Visible);
        Assert.Equal(Scenes + "MainMenu.tscn", CurrentScene);

        // Back closes the open check and keeps the game running.
        menu.Notification(Node.NotificationWmGoBackRequest);
        Assert.False(panel.Visible);
        Assert.False(tree.Quitting);

        Press<TextureButton>(menu, "GuiLayer/ForParentsButton");
        // The right answer hides the panel, and after one frame the parents' menu is the current
        // scene.
        Answer(panel, true);
        Run(1f / 60);
        Assert.False(panel.Visible);
        Assert.Equal(Scenes + "ForParentsMenu.tscn", CurrentScene);

        // With no check open, back quits.
        menu = Open<MainMenu>("MainMenu.tscn");
        // The panel on the newly opened menu is hidden explicitly, so CloseScene, called here
        // directly, finds no check to close and must set tree.Quitting.
        menu.GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel").Visible = false;
        menu.CloseScene();
        Assert.True(tree.Quitting);
    }

    [Fact]
    public void MainMenuLoadsTheSavedLanguageOnTheFirstRun()
    {
        // Language id 1 is written and flushed before the menu opens, so the menu can only learn
        // it from storage.
        var settings = new UserSettings();
        settings.SetLanguageId(1);
        settings.FlushToFile();
        // firstTimeRun is forced true so the menu takes its first-run path, and
        // DefinitionManager's countryId is set to 0 as well.
        SetStatic(typeof(MainMenu), "firstTimeRun", true);
        SetStatic(typeof(DefinitionManager), "countryId", 0);
        try
        {
            Open<MainMenu>("MainMenu.tscn");
            // Id 1 must give the pl_PL locale, and the 30 s hint must then come from the pl
            // folder.
            Assert.Equal(1, LanguageManager.GetCurrentLanguageId());
            Assert.Equal("pl_PL", TranslationServer.GetLocale());
            Run(30.1f);
            Assert.EndsWith("/pl/choose_game.mp3", SoundLines.Last());
        }
        finally
        {
            // Restored even when an assertion fails, so later tests start with firstTimeRun false,
            // the language id at -1 and the locale in English.
            SetStatic(typeof(MainMenu), "firstTimeRun", false);
            SetStatic(typeof(LanguageManager), "currentLanguageId", -1);
            TranslationServer.SetLocale("en");
        }
    }

    [Fact]
    public void ProtectionPanelAsksAProductWithOneRightAnswerAndAsksAgainOnAWrongOne()
    {
        // The panel is made in code and added to the root hidden, so the question it shows comes
        // from OpenPanel alone.
        var panel = new ProtectionPanel { Visible = false };
        tree.Root.AddChild(panel);
        bool passed = false;
        // Connect needs a Godot.Object target and a method name, so the lambda is wrapped in a
        // Callback and passed records that the pass signal fired.
        panel.Connect(nameof(ProtectionPanel.ParentProtectionPassedOkSignal), new Callback(() => passed = true), nameof(Callback.Fire));
        panel.OpenPanel();
        // Fifty wrong answers sample many questions: each must read like 7 × 8 = ? with both
        // factors from 2 to 9, offer three distinct answers with exactly one equal to the product
        // (56 here), and leave the panel open and unpassed.
        for (int i = 0; i < 50; i++)
        {
            // The pattern is anchored at both ends and uses the multiplication sign, so any extra
            // text around the question fails the match.
            var match = Regex.Match(panel.GetNode<Label>("QuestionLabel").Text, @"^(\d+) × (\d+) = \?$");
            Assert.True(match.Success);
            int a = int.Parse(match.Groups[1].Value), b = int.Parse(match.Groups[2].Value);
            Assert.InRange(a, 2, 9);
            Assert.InRange(b, 2, 9);
            var answers = Answers(panel);
            Assert.Equal(3, answers.Distinct().Count());
            Assert.Single(answers, x => x == a * b);
            Answer(panel, false);
            Assert.True(panel.Visible);
            Assert.False(passed);
        }
        // A single right answer after all those wrong ones hides the panel and fires the signal.
        Answer(panel, true);
        Assert.False(panel.Visible);
        Assert.True(passed);
    }

    [Fact]
    public void LighthouseMenuOpensItsFourGames()
    {
        var buttons = new (string Button, string Scene, uint GameType)[]
        {
            ("GuiLayer/MemoryButton", "gameChoose/GameChooseScene.tscn", (uint)GameTypeEnum.memory),
            ("GuiLayer/ItemMatchingButton", "gameChoose/GameChooseScene.tscn", (uint)GameTypeEnum.itemMatching),
            ("GuiLayer/FourAnswersButton", "fourAnswers/FourAnswersScene.tscn", 0),
            ("GuiLayer/DifferencesButton", "differences/DifferencesGalleryScene.tscn", 0),
        };
        foreach (var (button, scene, gameType) in buttons)
        {
            // Reset before opening, as in the main menu test, so rows expecting 0 prove the button
            // leaves gameType alone.
            GameChooseScene.SharedInfo.gameType = 0;
            var menu = Open<LighthouseMenu>("LighthouseMenu.tscn");
            // Looked up as BaseButton, so any button type at the path works; no time runs, so the
            // request must come from the signal alone.
            Press<BaseButton>(menu, button, 0);
            Assert.Equal(Scenes + scene, RequestedScene);
            Assert.Equal(gameType, GameChooseScene.SharedInfo.gameType);
        }
    }

    [Fact]
    public void CuriositiesBrowseWithWrapAroundAndSpeakTheShownOne()
    {
        // currentCuriosity is static, so it is set to 0 to start on the first of 13 whatever
        // earlier tests left there.
        SetStatic(typeof(CuriositiesScene), "currentCuriosity", 0);
        var scene = Open<CuriositiesScene>("CuriositiesScene.tscn");
        var title = scene.GetNode<Label>("GuiLayer/CuriosityPanel/TitleLabel");
        var count = scene.GetNode<Label>("GuiLayer/CuriosityPanel/CountLabel");
        var image = scene.GetNode<TextureRect>("GuiLayer/CuriosityPanel/Image");
        Assert.Equal(("Angel Falls", "1/13"), (title.Text, count.Text));

        // Prev from the first entry wraps to the last, 13/13, and updates the image and
        // description with the title.
        Press<TextureButton>(scene, "GuiLayer/PrevButton");
        Assert.Equal(("United States", "13/13", "res://resources/flags/united_states.png"), (title.Text, count.Text, image.Texture.ResourcePath));
        Assert.Equal("United_States_description", scene.GetNode<Label>("GuiLayer/CuriosityPanel/DescriptionLabel").Text);
        // Two Nexts go from 13 back to 1 and then on to 2.
        Press<TextureButton>(scene, "GuiLayer/NextButton");
        Press<TextureButton>(scene, "GuiLayer/NextButton");
        Assert.Equal(("Mount Kilimanjaro", "2/13"), (title.Text, count.Text));

        // Help speaks the file for the shown entry from the en/curiosities folder.
        Press<TextureButton>(scene, "GuiLayer/HelpButton");
        Assert.Equal(Sounds + "en/curiosities/mount_kilimanjaro.mp3", SoundLines.Last());
    }

    [Fact]
    public void BadgesSceneSetsUpOneBadgeAFrameAndShowsEarnedOnes()
    {
        // Every findOnMap flag mode gets 10 out of 10, so the flag badge should be earned, while
        // no animal mode is scored.
        var modes = GameModeManager.GetGameModes((uint)GameTypeEnum.findOnMap, (uint)QuizElementEnum.flag).ToList();
        Assert.NotEmpty(modes);
        modes.ForEach(mode => GameScoreStorage.SaveGameScore(mode.GetModeId(), new GameScore(10) { score = 10 }));
        // Read back from storage, as on a new start.
        SetStatic(typeof(GameScoreStorage), "scores", null);

        // The scene file's badges, made afresh for each opening.
        PackedScene.Register(Scenes + "badges/BadgesScene.tscn", () =>
        {
            // Each badge gets its quizElement through Set, as a scene file would set it, under a
            // GuiLayer like the real scene's.
            var scene = new BadgesScene();
            var guiLayer = new CanvasLayer { Name = "GuiLayer" };
            scene.AddChild(guiLayer);
            foreach (var (name, element) in new[] { ("FlagBadge", QuizElementEnum.flag), ("AnimalBadge", QuizElementEnum.animal) })
            {
                var badge = new Badge { Name = name };
                badge.Set("quizElement", element);
                guiLayer.AddChild(badge);
            }
            return scene;
        });
        var badges = Open<BadgesScene>("badges/BadgesScene.tscn");
        var earned = badges.GetNode<Badge>("GuiLayer/FlagBadge");
        var notEarned = badges.GetNode<Badge>("GuiLayer/AnimalBadge");
        // Nothing is set up at open; the badges get their textures on later frames.
        Assert.Null(earned.Texture);

        // After one frame only the first badge is set up: the _d file as its own texture and the
        // plain file on its Granted child, and it counts as granted.
        Run(1f / 60);
        Assert.Equal("res://resources/badges/findonmap_flag_d.png", earned.Texture?.ResourcePath);
        Assert.Equal("res://resources/badges/findonmap_flag.png", earned.GetNode<TextureRect>("Granted").Texture.ResourcePath);
        Assert.True(earned.IsGranted());
        Assert.Null(notEarned.Texture);

        // The second frame sets up the second badge, which gets its _d texture but is not granted.
        Run(1f / 60);
        Assert.Equal("res://resources/badges/findonmap_animal_d.png", notEarned.Texture?.ResourcePath);
        Assert.False(notEarned.IsGranted());
    }

    /// <summary>
    /// Reads the labels of AnswerButton1 to AnswerButton3 as ints; a label that is not a number
    /// makes int.Parse throw and fails the test.
    /// </summary>
    private static int[] Answers(ProtectionPanel panel) =>
        Enumerable.Range(1, 3).Select(i => int.Parse(panel.GetNode<StandardButton>("AnswerButton" + i).GetLabelText())).ToArray();

    /// <summary>
    /// Wraps a C# action in a Godot.Object so that a signal can call it through the method name
    /// Fire.
    /// </summary>
    private class Callback : Godot.Object
    {
        private readonly System.Action action;

        public Callback(System.Action action) => this.action = action;

        public void Fire() => action();
    }
}
