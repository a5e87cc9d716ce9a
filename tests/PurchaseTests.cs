/*
 * Covers the level choice scene, the parents' menu and in-app purchases on two store paths: the
 * Android path through the billing object reached as billing, and the iOS path through an
 * InAppStore registered as an engine singleton after OS.PlatformName is set to iOS. The
 * constructor registers builder methods for the choose and parents scenes, so Open gets node trees
 * built in code, and it resets GameChooseScene's shared info and its nonGrantedBadges static.
 * Purchase state is checked three ways: the panels in the parents' menu, the locked icons on level
 * buttons, and iap_cache.cfg read back encrypted with the device key. Dispose restores the device
 * id and the language id captured when the test object was made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling;
using Godot;
using Xunit;

/// <summary>Level choice, the parents' menu and the purchases behind them (jobs 3, 16, 17).</summary>
public class PurchaseTests : GameTest, IDisposable
{
    /// <summary>
    /// Full resource paths, compared with CurrentScene and with the last scene line in the Log.
    /// </summary>
    private const string ParentsMenu = "res://classes/scenes/ForParentsMenu.tscn";
    private const string FindGame = "res://classes/scenes/findGame/FindGameScene.tscn";
    private const string SoundButton = "GuiLayer/SoundPlate/SoundButton";
    /// <summary>
    /// Android product ids; Own removes all four before adding the wanted ones, so each call sets
    /// the exact owned set.
    /// </summary>
    private static readonly string[] AndroidSkus = { "remove_ads", "unlock_foods", "unlock_all", "unlock_differences" };
    /// <summary>
    /// Captured when the test object is made so that Dispose can restore it after tests that change
    /// the language.
    /// </summary>
    private readonly int languageId = LanguageManager.GetCurrentLanguageId();

    public PurchaseTests()
    {
        // Registered before any Open, so these two paths resolve to the trees built by
        // MakeChooseScene and MakeParentsMenu.
        PackedScene.Register(ChooseScene, MakeChooseScene);
        PackedScene.Register(ParentsMenu, MakeParentsMenu);
        // Each test starts on findOnMap with no returning game mode, no best-score flag and an
        // empty nonGrantedBadges map, because these are statics shared between tests.
        GameChooseScene.SharedInfo.gameType = GameType.findOnMap;
        GameChooseScene.SharedInfo.gameMode = null;
        GameChooseScene.SharedInfo.wasBestScore = false;
        SetStatic(typeof(GameChooseScene), "nonGrantedBadges", new Dictionary<uint, List<uint>>());
    }

    void IDisposable.Dispose()
    {
        // Tests that read the cache as another device change OS.UniqueId, so it is put back to
        // this machine's name.
        OS.UniqueId = Environment.MachineName;
        SetStatic(typeof(LanguageManager), "currentLanguageId", languageId);
        // The unqualified call binds to an inherited Dispose, not to this explicit interface
        // implementation, so there is no recursion.
        Dispose();
    }

    [Fact]
    public void LevelChoice()
    {
        var flags = Modes(QuizElement.flag);
        // Europe gets 10 of 10 and the second region 5 with 5 errors; these show below as 3 stars
        // and 1 star.
        GameScoreStorage.SaveGameScore(flags[0].GetModeId(), new GameScore(10) { score = 10 });
        GameScoreStorage.SaveGameScore(flags[1].GetModeId(), new GameScore(10) { score = 5, errors = 5 });
        // MainMenu is pushed so that exit from the choose scene has a scene to go back to.
        SceneManager.GetSceneManager().PushScene("res://classes/scenes/MainMenu.tscn");
        var scene = Open<GameChooseScene>("gameChoose/GameChooseScene.tscn");
        // The map opens scaled below 0.2 and must be at full size after 1.4 s; only the flag
        // levels are shown.
        Assert.True(scene.GetNode<TextureRect>("GuiLayer/Map").RectScale.x < 0.2f);
        Assert.True(scene.GetNode<Control>("GuiLayer/flag").Visible);
        Assert.False(scene.GetNode<Control>("GuiLayer/food").Visible);

        var regions = new[] { "europe", "americaNorth", "americaSouth", "africa" };
        // Stars counts visible star icons: 3, 1 and then 0 for the two unplayed regions;
        // americaSouth, right after the last played level, is enabled while africa is disabled.
        Assert.Equal(new[] { 3, 1, 0, 0 }, regions.Select(r => Stars(Level(scene, "flag", r))));
        Assert.Equal(new[] { false, false, false, true }, regions.Select(r => Level(scene, "flag", r).Disabled));
        // Of these four levels only food europe shows the locked icon.
        Assert.Equal(new[] { true, false, false, false },
            new[] { ("food", "europe"), ("food", "americaNorth"), ("flag", "europe"), ("famousPlace", "europe") }.Select(l => Locked(scene, l.Item1, l.Item2)));
        Run(1.4f);
        Assert.Equal(Vector2.One, scene.GetNode<TextureRect>("GuiLayer/Map").RectScale);
        // After the map settles, the open unplayed level americaSouth is scaled above 1.05.
        Assert.True(Level(scene, "flag", "americaSouth").RectScale.x > 1.05f);

        // The food mode button in the upper panel swaps which level container is visible.
        scene.GetNode<MapModeButton>("GuiLayer/UpperPanel/CenterContainer/HBoxContainer/food").EmitSignal("pressed");
        Assert.True(scene.GetNode<Control>("GuiLayer/food").Visible);
        Assert.False(scene.GetNode<Control>("GuiLayer/flag").Visible);

        var check = scene.GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel");
        // A locked level opens the parents' check; exit closes it and stays on the choose scene,
        // and a right answer on a second try goes to the parents' menu.
        Level(scene, "food", "europe").EmitSignal("pressed");
        Assert.True(check.Visible);
        scene.GetNode<TextureButton>("GuiLayer/ExitButton").EmitSignal("pressed");
        Run(0.1f);
        Assert.False(check.Visible);
        Assert.Equal(ChooseScene, CurrentScene);
        Level(scene, "food", "europe").EmitSignal("pressed");
        Answer(check, true);
        Run(0.1f);
        Assert.Equal(ParentsMenu, CurrentScene);

        // Exit from the parents' menu returns to the choose scene as a new instance, so scene is
        // read again from the tree.
        tree.CurrentScene.GetNode<TextureButton>("GuiLayer/ExitButton").EmitSignal("pressed");
        Run(0.1f);
        scene = (GameChooseScene)tree.CurrentScene;
        Assert.Equal(ChooseScene, CurrentScene);
        // An open level starts FindGameScene, and exit then asks for MainMenu, the scene pushed at
        // the start.
        Level(scene, "flag", "americaSouth").EmitSignal("pressed");
        Assert.EndsWith("[scene] " + FindGame, Log.Trim());
        scene.GetNode<TextureButton>("GuiLayer/ExitButton").EmitSignal("pressed");
        Assert.EndsWith("[scene] res://classes/scenes/MainMenu.tscn", Log.Trim());
    }

    [Fact]
    public void BackFromGameGrantsTheBadgeAndAnimatesTheBestScoreOnce()
    {
        Open<GameChooseScene>("gameChoose/GameChooseScene.tscn");
        var flags = Modes(QuizElement.flag);
        // All flag modes at full score, with the last one marked as just played with a best score:
        // the state a return from a game leaves.
        flags.ForEach(mode => GameScoreStorage.SaveGameScore(mode.GetModeId(), new GameScore(10) { score = 10 }));
        GameChooseScene.SharedInfo.gameMode = flags.Last();
        GameChooseScene.SharedInfo.wasBestScore = true;

        var scene = Open<GameChooseScene>("gameChoose/GameChooseScene.tscn");
        var star = Level(scene, "flag", "world").GetNode<TextureRect>("StarLeft");
        // The world level's left star starts almost at zero scale and must be at full size after 4
        // s; wasBestScore is already cleared at open, so the animation plays once.
        Assert.True(star.RectScale.x < 0.1f);
        Assert.False(GameChooseScene.SharedInfo.wasBestScore);
        Run(4);
        Assert.Equal(Vector2.One, star.RectScale);
        // Granting the badge plays its sound exactly once.
        Assert.Single(Sounds("badge_granted.mp3"));
        Assert.True(scene.GetNode<Badge>("GuiLayer/Badge").IsGranted());

        // A reopened scene shows the star at full size and plays no second badge sound.
        scene = Open<GameChooseScene>("gameChoose/GameChooseScene.tscn");
        Assert.Equal(Vector2.One, Level(scene, "flag", "world").GetNode<TextureRect>("StarLeft").RectScale);
        Run(2);
        Assert.Single(Sounds("badge_granted.mp3"));
    }

    [Fact]
    public void ParentsMenuJob()
    {
        // Polish is chosen and sound turned off through the main menu before the parents' menu
        // opens.
        LanguageManager.ChangeLanguage(1);
        Open<MainMenu>("MainMenu.tscn").GetNode<TextureButton>(SoundButton).EmitSignal("toggled", true);
        var menu = Open<ForParentsMenu>("ForParentsMenu.tscn");
        var language = menu.GetNode<OptionButton>("GuiLayer/LanguageButton");
        // The language option shows the current id, 1.
        Assert.Equal(1, language.Selected);
        // Choosing item 2 switches the locale to es_ES and saves id 2 next to the sound setting.
        language.EmitSignal("item_selected", 2);
        Assert.Equal("es_ES", TranslationServer.GetLocale());
        // The language is saved beside the sound turned off on the main menu, which stays off.
        Assert.Equal((2, false), (new UserSettings().GetLanguageId(), new UserSettings().IsSoundEnabled()));

        // On Android the panels come in this order, with their labels as untranslated keys.
        var panels = Panels(menu);
        Assert.Equal(new[] { "UNLOCK_ALL_TR", "REMOVE_ADS_TR", "UNLOCK_FOODS_TR", "UNLOCK_DIFFERENCES_TR" },
            panels.Select(p => p.GetNode<Label>("Label").Text));
        // These prices are shown before any refresh; after SetPrice and a press of refresh, the
        // new foods price appears once more than a second has run.
        Assert.Equal(new[] { "5.99 $", "3.99 $", "1.99 $", "1.99 $" }, panels.Select(Price));
        billing.SetPrice("unlock_foods", "1,49 €");
        menu.GetNode<TextureButton>("GuiLayer/RefreshButton").EmitSignal("pressed");
        Run(1.1f);
        Assert.Equal("1,49 €", Price(panels[2]));

        // Buying here fails with BillingUnavailable in the Log, and neither the panel nor the food
        // levels count as bought.
        panels[2].GetNode<StandardButton>("Button").EmitSignal("pressed");
        Run(1.1f);
        Assert.Contains("Purchase error: BillingUnavailable", Log);
        Assert.False(Bought(panels[2]));
        Assert.False(IapManager.GetInstance(menu).IsGameModePurchased(QuizElement.food));

        // Rate and privacy each hand a link to the shell, logged in press order.
        menu.GetNode<TextureButton>("GuiLayer/RateAppButton").EmitSignal("pressed");
        menu.GetNode<TextureButton>("GuiLayer/PrivacyPolicyButton").EmitSignal("pressed");
        Assert.Contains("[shell] https://play.google.com/store/apps/details?id=APP_ID_PLACEHOLDER\n[shell] https://app-site.example/", Log);
        // After all this the main menu's sound button still reads pressed, meaning sound off, and
        // the language id is still 2.
        Assert.True(Open<MainMenu>("MainMenu.tscn").GetNode<TextureButton>(SoundButton).Pressed);
        Assert.Equal(2, new UserSettings().GetLanguageId());
    }

    [Fact]
    public void AndroidPurchaseIsQueriedAcknowledgedCachedAndRefunded()
    {
        // The foods product is owned before the scene opens, so opening it must query the
        // purchase, acknowledge it, unlock food and cache true under its id.
        billing.AddOwnedProduct("unlock_foods");
        var scene = Open<GameChooseScene>("gameChoose/GameChooseScene.tscn");
        Assert.False(Locked(scene, "food", "europe"));
        Assert.True(billing.IsAcknowledged("unlock_foods"));
        Assert.Equal(true, Cache().GetValue("", "unlock_foods"));
        // Unlocked, the food level goes straight to FindGameScene without the parents' check.
        Level(scene, "food", "europe").EmitSignal("pressed");
        Assert.EndsWith("[scene] " + FindGame, Log.Trim());

        // Removing the product and sending NotificationAppResumed to the billing node makes the
        // game ask again; the refund relocks food, drops the cache entry, and a press opens the
        // check.
        billing.RemoveOwnedProduct("unlock_foods");
        tree.Root.GetNode("GooglePlayBilling").Notification(Node.NotificationAppResumed);
        scene = Open<GameChooseScene>("gameChoose/GameChooseScene.tscn");
        Assert.True(Locked(scene, "food", "europe"));
        Assert.Null(Cache().GetValue("", "unlock_foods"));
        Level(scene, "food", "europe").EmitSignal("pressed");
        Assert.True(scene.GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel").Visible);
    }

    [Fact]
    public void IosProductInfoPurchaseAndRestore()
    {
        // The platform name and the registered InAppStore together put IapManager on the iOS path.
        OS.PlatformName = "iOS";
        var store = new InAppStore();
        Engine.RegisterSingleton("InAppStore", store);
        store.SetPrice("unlock_foods_gk", "3,49 €");
        var menu = Open<ForParentsMenu>("ForParentsMenu.tscn");
        var panels = Panels(menu);
        // iOS lists three panels, with no panel for removing ads.
        Assert.Equal(new[] { "UNLOCK_ALL_TR", "UNLOCK_FOODS_TR", "UNLOCK_DIFFERENCES_TR" }, panels.Select(p => p.GetNode<Label>("Label").Text));
        Run(1.1f);
        // After 1.1 s the prices come from the store: foods shows the value set on it, the other
        // two show their own amounts.
        Assert.Equal(new[] { "6.99 $", "3,49 €", "2.99 $" }, panels.Select(Price));

        // Buying a product the store does not own logs an error and leaves the panel unbought;
        // once the store owns it, the same press marks it bought.
        panels[1].GetNode<StandardButton>("Button").EmitSignal("pressed");
        Run(1.1f);
        Assert.Contains("Iap manager, error for event: purchase", Log);
        Assert.False(Bought(panels[1]));
        store.AddOwnedProduct("unlock_foods_gk");
        panels[1].GetNode<StandardButton>("Button").EmitSignal("pressed");
        Run(1.1f);
        Assert.True(Bought(panels[1]));

        // Refresh reports owned products only after the wait: the differences panel is still
        // unbought right after the press.
        store.AddOwnedProduct("unlock_differences_gk");
        menu.GetNode<TextureButton>("GuiLayer/RefreshButton").EmitSignal("pressed");
        Assert.False(Bought(panels[2]));
        Run(1.1f);
        Assert.Equal(new[] { false, true, true }, panels.Select(Bought));
        // Both the restored and the bought product are cached as true.
        Assert.Equal(true, Cache().GetValue("", "unlock_differences_gk"));
        Assert.Equal(true, Cache().GetValue("", "unlock_foods_gk"));
    }

    [Fact]
    public void AndroidContentRulesAndUnlockAll()
    {
        // The manager comes from the test tree's root.
        var manager = IapManager.GetInstance(tree.Root);
        // With nothing owned on Android, food levels, food puzzles and differences other than
        // animals are locked.
        Assert.Equal("foodLevels foodPuzzles otherDifferences", LockedContent(manager));
        Own(manager, "remove_ads");
        // remove_ads unlocks no content.
        Assert.Equal("foodLevels foodPuzzles otherDifferences", LockedContent(manager));
        Own(manager, "unlock_foods");
        Assert.Equal("otherDifferences", LockedContent(manager));
        Own(manager, "unlock_differences");
        Assert.Equal("foodLevels foodPuzzles", LockedContent(manager));
        // unlock_all leaves nothing locked and also counts as owning removeAds.
        Own(manager, "unlock_all");
        Assert.Equal("", LockedContent(manager));
        Assert.True(manager.IsProductOwned(ProductSku.removeAds));

        // With everything owned, all four panels show bought.
        var panels = Panels(Open<ForParentsMenu>("ForParentsMenu.tscn"));
        Assert.Equal(4, panels.Count);
        Assert.All(panels, panel => Assert.True(Bought(panel)));
    }

    [Fact]
    public void IosContentRulesAndUnlockAll()
    {
        OS.PlatformName = "iOS";
        var store = new InAppStore();
        Engine.RegisterSingleton("InAppStore", store);
        var manager = IapManager.GetInstance(tree.Root);
        // On iOS more is locked at the start, and each product removes only its own group until
        // nothing is left.
        Assert.Equal("foodLevels famousLevels foodPuzzles famousPuzzles otherColoring otherDifferences", LockedContent(manager));
        Buy(manager, store, ProductSku.unlockFoods, "unlock_foods_gk");
        Assert.Equal("famousLevels famousPuzzles otherColoring otherDifferences", LockedContent(manager));
        Buy(manager, store, ProductSku.unlockFamousPlaces, "unlock_famous_places_gk");
        Assert.Equal("otherColoring otherDifferences", LockedContent(manager));
        Buy(manager, store, ProductSku.unlockColoring, "unlock_coloring_gk");
        Assert.Equal("otherDifferences", LockedContent(manager));
        Buy(manager, store, ProductSku.unlockDifferences, "unlock_differences_gk");
        Assert.Equal("", LockedContent(manager));

        // With the cache deleted and a fresh store, a restarted manager finds content locked
        // again, until unlock_all frees it all at once.
        System.IO.File.Delete(Path.Combine(userDir, "iap_cache.cfg"));
        store = new InAppStore();
        Engine.RegisterSingleton("InAppStore", store);
        manager = Restart();
        Assert.NotEqual("", LockedContent(manager));
        Buy(manager, store, ProductSku.unlockAll, "unlock_all_gk");
        Assert.Equal("", LockedContent(manager));
    }

    [Fact]
    public void CacheIsReadBackWithTheDeviceKeyOnly()
    {
        OS.PlatformName = "iOS";
        var store = new InAppStore();
        Engine.RegisterSingleton("InAppStore", store);
        Buy(IapManager.GetInstance(tree.Root), store, ProductSku.unlockColoring, "unlock_coloring_gk");
        // The product id does not appear as plain text in the encrypted cache file.
        Assert.DoesNotContain("unlock_coloring_gk", System.IO.File.ReadAllText(Path.Combine(userDir, "iap_cache.cfg")));

        // A fresh store owns nothing, so the restarted manager can only learn of the coloring
        // purchase from the cache; with another device id the key differs and the purchase is not
        // seen.
        Engine.RegisterSingleton("InAppStore", new InAppStore());
        Assert.True(Restart().IsColoringCategoryPurchased("animals"));
        OS.UniqueId = "another-device";
        Assert.False(Restart().IsColoringCategoryPurchased("animals"));
    }

    /// <summary>
    /// Builds the tree the choose scene expects: for each quiz element, a mode button under
    /// UpperPanel/CenterContainer/HBoxContainer and a level container under GuiLayer named after
    /// it, and in each container one LevelButton per region holding three star icons and a locked
    /// icon. Level and Locked rely on these paths.
    /// </summary>
    private static Node MakeChooseScene()
    {
        var scene = new GameChooseScene();
        var gui = Add(scene, new CanvasLayer { Name = "GuiLayer" });
        var modes = Add(Add(Add(gui, new UpperPanel { Name = "UpperPanel" }), new CenterContainer { Name = "CenterContainer" }),
            new HBoxContainer { Name = "HBoxContainer" });
        // Enum.GetValues lists values in ascending order, so Skip(1) drops the lowest value of
        // each enum.
        foreach (QuizElementEnum qe in Enum.GetValues(typeof(QuizElementEnum)).Cast<QuizElementEnum>().Skip(1))
        {
            Add(modes, new MapModeButton { Name = qe.ToString() }).Set("quizElement", qe);
            var container = Add(gui, new LevelButtonContainer { Name = qe.ToString() });
            container.Set("quizElement", qe);
            foreach (RegionFlagEnum region in Enum.GetValues(typeof(RegionFlagEnum)).Cast<RegionFlagEnum>().Skip(1))
            {
                var button = Add(container, new LevelButton { Name = region.ToString() });
                button.Set("regionFlag", region);
                foreach (string part in new[] { "StarRight", "StarMiddle", "StarLeft", "LockedIcon" })
                {
                    // Every icon starts hidden, so a visible one means the scene showed it.
                    Add(button, new TextureRect { Name = part, Visible = false });
                }
            }
        }
        Add(gui, new ProtectionPanel { Name = "ProtectionPanel", Visible = false });
        return scene;
    }

    /// <summary>
    /// A parents' menu holding a language option with items 0 to 2 and a started Timer.
    /// </summary>
    private static Node MakeParentsMenu()
    {
        var menu = new ForParentsMenu();
        var language = Add(Add(menu, new CanvasLayer { Name = "GuiLayer" }), new OptionButton { Name = "LanguageButton" });
        language.AddItem("English", 0);
        language.AddItem("Polski", 1);
        language.AddItem("Español", 2);
        Add(menu, new Timer { Name = "Timer" }).Start();
        return menu;
    }

    /// <summary>
    /// Returns the child with its own type, so calls can nest to build paths.
    /// </summary>
    private static T Add<T>(Node parent, T child) where T : Node
    {
        parent.AddChild(child);
        return child;
    }

    /// <summary>
    /// The findOnMap modes for one quiz element, in catalogue order.
    /// </summary>
    private static List<GameMode> Modes(uint qe) => GameModeManager.GetGameModes(GameType.findOnMap, qe).ToList();

    private static LevelButton Level(Node scene, string qe, string region) => scene.GetNode<LevelButton>("GuiLayer/" + qe + "/" + region);

    /// <summary>
    /// Counts visible star icons, from 0 to 3.
    /// </summary>
    private static int Stars(LevelButton button) => new[] { "StarRight", "StarMiddle", "StarLeft" }.Count(s => button.GetNode<TextureRect>(s).Visible);

    private static bool Locked(Node scene, string qe, string region) => Level(scene, qe, region).GetNode<TextureRect>("LockedIcon").Visible;

    private static List<IapPanel> Panels(Node menu) =>
        menu.GetNode<VBoxContainer>("GuiLayer/ScrollContainer/VBoxContainer").GetChildren().OfType<IapPanel>().ToList();

    private static string Price(IapPanel panel) => panel.GetNode<StandardButton>("Button").GetLabelText();

    /// <summary>
    /// Bought needs both the purchased label shown and the buy button hidden.
    /// </summary>
    private static bool Bought(IapPanel panel) =>
        panel.GetNode<Label>("PurchasedLabel").Visible && !panel.GetNode<StandardButton>("Button").Visible;

    /// <summary>
    /// Exact equality with the whole line, so each matching line counts once and no trimming is
    /// done.
    /// </summary>
    private IEnumerable<string> Sounds(string name) => Log.Split('\n').Where(line => line == "[sound] res://resources/sounds/" + name);

    /// <summary>
    /// Opens the cache with the SHA-256 of the device id as the key and fails the test unless it
    /// loads with Error.Ok.
    /// </summary>
    private static ConfigFile Cache()
    {
        var cache = new ConfigFile();
        Assert.Equal(Error.Ok, cache.LoadEncrypted("user://iap_cache.cfg", OS.GetUniqueId().SHA256Buffer()));
        return cache;
    }

    /// <summary>The game started again: a new tree with the autoloads, and its own manager.</summary>
    private static IapManager Restart()
    {
        // A separate SceneTree with only the audio and billing nodes, so the manager is taken from
        // the new root.
        var restarted = new SceneTree();
        restarted.Root.AddChild(new GlobalAudioPlayer { Name = "GlobalAudioPlayer" });
        restarted.Root.AddChild(new GooglePlayBilling { Name = "GooglePlayBilling" });
        return IapManager.GetInstance(restarted.Root);
    }

    /// <summary>The store holds exactly these purchases, and the game asks it again.</summary>
    private void Own(IapManager manager, params string[] skus)
    {
        // Clearing all Android ids first makes the owned set exactly skus; RestorePurchases then
        // has the manager ask the store again.
        AndroidSkus.ToList().ForEach(billing.RemoveOwnedProduct);
        skus.ToList().ForEach(billing.AddOwnedProduct);
        manager.RestorePurchases();
    }

    /// <summary>
    /// The store must own the id before Purchase, and CheckPendingEvents then handles the store's
    /// reply at once.
    /// </summary>
    private static void Buy(IapManager manager, InAppStore store, ProductSku sku, string productId)
    {
        store.AddOwnedProduct(productId);
        manager.Purchase(sku);
        manager.CheckPendingEvents();
    }

    /// <summary>
    /// Joins, with spaces and in list order, the names of the checks that return false; for
    /// example, with only unlock_foods owned on Android, the result is otherDifferences, and it is
    /// empty when all pass.
    /// </summary>
    private static string LockedContent(IapManager m) => string.Join(" ", new[]
    {
        ("foodLevels", m.IsGameModePurchased(QuizElement.food)),
        ("famousLevels", m.IsGameModePurchased(QuizElement.famousPlace)),
        ("flagLevels", m.IsGameModePurchased(QuizElement.flag)),
        ("foodPuzzles", m.IsPuzzleCategoryPurchased("foods")),
        ("famousPuzzles", m.IsPuzzleCategoryPurchased("famousPlaces")),
        ("animalPuzzles", m.IsPuzzleCategoryPurchased("animals")),
        ("worldColoring", m.IsColoringCategoryPurchased("world")),
        ("otherColoring", m.IsColoringCategoryPurchased("animals")),
        ("animalDifferences", m.IsDifferencesCategoryPurchased("animals")),
        ("otherDifferences", m.IsDifferencesCategoryPurchased("city")),
    }.Where(rule => !rule.Item2).Select(rule => rule.Item1));
}
