using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling;
using Godot;
using Xunit;

// The game keeps its state in statics, as one game process does, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the engine's part for a test: a fresh tree with the autoloads, the Android device plugins,
/// its own user:// folder, the game's cached storage and the registered scene factories forgotten. The
/// engine stand-in's lines ([scene] ..., [sound] ...) are kept in Log.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const string Scenes = "res://classes/scenes/";
    protected const string ChooseScene = Scenes + "gameChoose/GameChooseScene.tscn";
    protected readonly SceneTree tree;
    protected readonly GodotGooglePlayBilling billing = new GodotGooglePlayBilling();
    protected readonly AdMob adMob = new AdMob();
    protected readonly string userDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    static GameTest()
    {
        DefinitionManager.InitializeDefinitions();
        SetStatic(typeof(MainMenu), "firstTimeRun", false);
    }

    protected GameTest()
    {
        Directory.CreateDirectory(userDir);
        Environment.SetEnvironmentVariable("GODOT_USER_DIR", userDir);
        Console.SetOut(log);
        OS.PlatformName = "Android";
        GD.Seed(7);
        Engine.RegisterSingleton("GodotGooglePlayBilling", billing);
        Engine.RegisterSingleton("AdMob", adMob);
        Engine.RegisterSingleton("InAppStore", new InAppStore());
        foreach (var (type, field) in new[] { (typeof(GameScoreStorage), "scores"), (typeof(PuzzleGameStorage), "savedPuzzles"),
            (typeof(ColoringGameStorage), "savedColors"), (typeof(DifferencesGameStorage), "savedDifferences") })
        {
            SetStatic(type, field, null);
        }
        SetStatic(typeof(MainMenu), "gamesHintShowed", false);
        ((System.Collections.IDictionary)typeof(PackedScene).GetField("factories", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(SceneManager).GetField("sceneStack", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(SceneManager.GetSceneManager(), new System.Collections.Generic.Stack<string>());

        tree = new SceneTree();
        tree.Root.AddChild(new GlobalAudioPlayer { Name = "GlobalAudioPlayer" });
        tree.Root.AddChild(new GooglePlayBilling { Name = "GooglePlayBilling" });
    }

    protected string Log => log.ToString();

    protected static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary>Changes to a scene (under res://classes/scenes/) and runs one frame.</summary>
    protected T Open<T>(string scene) where T : Node
    {
        tree.ChangeScene(Scenes + scene);
        Run(1f / 60);
        return (T)tree.CurrentScene;
    }

    /// <summary>Presses the parents' check's button with the right answer, or with a wrong one.</summary>
    protected static void Answer(ProtectionPanel panel, bool right)
    {
        string[] question = panel.GetNode<Label>("QuestionLabel").Text.Split(' ');
        string product = (int.Parse(question[0]) * int.Parse(question[2])).ToString();
        Enumerable.Range(1, 3).Select(i => panel.GetNode<StandardButton>("AnswerButton" + i))
            .First(button => (button.GetLabelText() == product) == right).EmitSignal("pressed");
    }

    /// <summary>Steps the tree at 60 frames a second.</summary>
    protected void Run(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            tree.Step(1f / 60);
        }
    }

    /// <summary>The path of the scene the game opened last.</summary>
    protected string CurrentScene => tree.CurrentScene?.Filename;

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(userDir, true);
    }
}
