/*
 * Walks the puzzle, coloring and differences galleries from the thumbnail grid through a page to
 * its saved progress and lock state. The constructor clears the static thumbnail cache and
 * registers page factories for every element path that the gallery directories list. PuzzlePage,
 * ColoringPage and DifferencesPage build small pages of known geometry, so taps and drags can aim
 * at fixed points. Each test opens a gallery with OpenGallery, presses a thumbnail and plays with
 * Tap, Drag and Press. LeaveAndReadBack clears a storage class's static cache, so the done icons
 * come from the saved file. Restoring billing products unlocks the categories the platform sells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

/// <summary>Puzzle, coloring and differences: galleries and pages (DESIGN.md jobs 11, 12, 13).</summary>
public class GalleryTests : GameTest
{
    /// <summary>
    /// The two colors each coloring page offers; CorrectColor alternates between them.
    /// </summary>
    private static readonly Color Red = new Color(1, 0, 0), Blue = new Color(0, 0, 1);

    public GalleryTests()
    {
        // The game's thumbnail cache lives as long as the process; each test starts without it.
        SetStatic(typeof(GalleryCache), "images", new Dictionary<string, GalleryCacheInfo>());
        foreach (var button in new[] { "Puzzle", "Coloring", "Differences" })
        {
            PackedScene.Register(Scenes + "gameChoose/" + button + "GalleryButton.tscn", () => new GalleryButton());
        }
        // Icons reads these buttons' Disabled flags as the differences still to be found.
        PackedScene.Register(Scenes + "differences/DifferenceProgress.tscn", () => new TextureButton());
        // Every element of each gallery gets the same page. For coloring that is two parts, not
        // free, and no help window.
        RegisterPages(PuzzleGameScene.puzzleDirs, PuzzlePage);
        RegisterPages(ColoringGameScene.coloringDirs, () => ColoringPage(false, 2, false));
        RegisterPages(DifferencesGameScene.differenceDirs, DifferencesPage);
        // The pencil row starts with an expander in the scene file; the hint has its sprite.
        PackedScene.Register(Scenes + "coloringGame/ColoringGameScene.tscn", () =>
            Build(new ColoringGameScene(), "GuiLayer/PencilPanel/PencilContainer", new Control { Name = "LeftExpander" }));
        // The sprite starts at (0, 500), away from every mark, so HintAt passes only after the
        // hint has moved it onto a mark.
        PackedScene.Register(Scenes + "differences/DifferencesGameScene.tscn", () =>
            Build(new DifferencesGameScene(), "GuiLayer/DifferencePage/ImagesClippingContainer/ZoomContainer/Hint",
                new SingleHintAnimation { RectPosition = new Vector2(0, 500) }));
    }

    [Fact]
    public void PuzzlePageIsSolvedSavedAndShownDone()
    {
        var gallery = OpenGallery("puzzle/PuzzleGalleryScene.tscn");
        Assert.False(Done("animals", 1));
        // Thumbnail 1 of animals opens Alpaca.
        Press(Grid("animals").GetChild(1));
        Run(1);
        var page = Gui(".").GetChildren().OfType<PuzzleContainer>().Single();
        Assert.Equal(Scenes + "puzzle/animals/Alpaca.tscn", page.Filename);
        // Sorted by PartId, so pieces[0] has its home at (300, 200) and pieces[1] at (500, 200).
        var pieces = page.GetChildren().OfType<PuzzleRect>().OrderBy(p => p.PartId).ToList();
        Assert.All(pieces, p => Assert.True(p.CanBeDragged() && !p.IsPlacedNearInitialPosition()));

        // Dropped 60 px below its home, the piece stays where it was dropped and can still be
        // dragged.
        Drag(pieces[0], new Vector2(300, 260));
        Assert.True(pieces[0].CanBeDragged());
        Assert.Equal(new Vector2(300, 260), pieces[0].RectPosition);
        // (310, 215) is 10 and 15 px from the home at (300, 200). The piece snaps home and can no
        // longer be dragged.
        Drag(pieces[0], new Vector2(310, 215));
        Assert.False(pieces[0].CanBeDragged());
        Assert.Equal(new Vector2(300, 200), pieces[0].RectPosition);
        Assert.Equal(0, Sounds("correct"));
        // (490, 190) is 10 px off the second home at (500, 200). Placing the last piece plays the
        // correct sound once and asks for one ad.
        Drag(pieces[1], new Vector2(490, 190));
        Assert.False(pieces[1].CanBeDragged());
        Assert.Equal(1, Sounds("correct"));
        Assert.Equal(1, adMob.FullScreenAdsShown);

        LeaveAndReadBack(gallery, typeof(PuzzleGameStorage), "savedPuzzles", 1);
        Assert.True(Done("animals", 1));
        Assert.False(Done("animals", 0));
    }

    [Fact]
    public void PuzzleCategoriesLockByTheProductsSold()
    {
        OpenGallery("puzzle/PuzzleGalleryScene.tscn");
        // Android sells unlockFoods, not unlockFamousPlaces.
        Assert.True(Locked("foods", 0));
        // famousPlaces and animals are open without any purchase.
        Assert.False(Locked("famousPlaces", 0) || Locked("animals", 0));
        PressLockedAndPassCheck(Grid("foods").GetChild(0));

        // Thumbnail 9 of famousPlaces is WorldMap. Next skips the locked foods and goes to
        // animals/Alligator.
        Press(Grid("famousPlaces").GetChild(9));
        Run(0.5f);
        var scene = tree.CurrentScene;
        Press(Gui("NextButton"));
        Assert.Equal("animals/Alligator", Current(PuzzleGameScene.puzzleDirs));
        Press(Gui("PrevButton"));
        Assert.Equal("famousPlaces/WorldMap", Current(PuzzleGameScene.puzzleDirs));

        // Once unlock_foods is restored, the page after WorldMap is foods/Banana.
        billing.AddOwnedProduct("unlock_foods");
        IapManager.GetInstance(scene).RestorePurchases();
        Press(Gui("NextButton"));
        Assert.Equal("foods/Banana", Current(PuzzleGameScene.puzzleDirs));
    }

    [Fact]
    public void ColoringPageIsColoredCheckedSavedAndShownDone()
    {
        var gallery = OpenGallery("coloringGame/ColoringGalleryScene.tscn");
        Assert.False(Done("world", 0));
        Press(Grid("world").GetChild(0));
        Run(0.1f);
        Assert.Equal(Scenes + "coloringGame/ColoringGameScene.tscn", CurrentScene);
        var pencils = Pencils();
        // Two color pencils and the random pencil last.
        Assert.Equal(3, pencils.Count);
        Assert.IsType<RandomColoredPencil>(pencils[2]);
        Assert.Equal(new[] { Red, Blue }, pencils.Take(2).Select(p => p.GetNode<CanvasItem>("PaintTexture").Modulate));
        // The selected pencil is drawn at 1.1 scale; the first pencil starts selected.
        Assert.Equal(new[] { 1.1f, 1f, 1f }, pencils.Select(p => p.RectScale.x));

        var parts = Parts();
        // Part 1 wants blue, but a tap with the red pencil still paints it red.
        Tap(Center(parts[1]));
        Assert.Equal(Red, parts[1].Modulate);
        // The random pencil takes the other of the page's two colors on each stroke after its first.
        Press(pencils[2]);
        Assert.Equal(new[] { 1f, 1f, 1.1f }, pencils.Select(p => p.RectScale.x));
        Tap(Center(parts[1]));
        Color first = parts[1].Modulate;
        Tap(Center(parts[1]));
        // Sorting by the red channel puts blue (r 0) first, so the two strokes may come in either
        // order.
        Assert.Equal(new[] { Blue, Red }, new[] { first, parts[1].Modulate }.OrderBy(c => c.r));
        Press(pencils[1]);
        Assert.Equal(new[] { 1f, 1.1f, 1f }, pencils.Select(p => p.RectScale.x));
        Tap(Center(parts[1]));
        // Part 1 is now correct, but part 0 was painted red on page load... no: part 0 is still
        // white, so no correct sound yet.
        Assert.Equal(Blue, parts[1].Modulate);
        Assert.Equal(0, Sounds("correct"));
        Press(pencils[0]);
        // Part 0 in red completes the page: one correct sound and one ad.
        Tap(Center(parts[0]));
        Assert.Equal(1, Sounds("correct"));
        Assert.Equal(1, adMob.FullScreenAdsShown);

        LeaveAndReadBack(gallery, typeof(ColoringGameStorage), "savedColors", 1);
        Assert.True(Done("world", 0));
        Assert.False(Done("world", 1));
    }

    [Fact]
    public void ColoringHelpRefreshAndFreePages()
    {
        // Only these two paths get the help window and the free nine-part page; every other page
        // keeps the constructor's two-part one.
        PackedScene.Register(Scenes + "coloringGame/world/Europe.tscn", () => ColoringPage(false, 2, true));
        PackedScene.Register(Scenes + "coloringGame/world/NorthAmerica.tscn", () => ColoringPage(true, 9, false));
        ColoringGameScene.coloringDirs.SetCurrentElement(0, 0);
        Open<ColoringGameScene>("coloringGame/ColoringGameScene.tscn");
        var help = (TextureButton)Gui("HelpButton");
        var window = Page().GetNode<ColoringHelpWindow>("HelpWindow");
        Assert.True(help.Visible);
        Press(help);
        Assert.True(window.Visible);
        var parts = Parts();
        // Part 0's centre (125, 125) lies inside the open help window at 90 to 130, so the tap
        // leaves the part white.
        Tap(Center(parts[0]));
        Assert.Equal(Colors.White, parts[0].Modulate);
        Press(window.GetNode<Node>("Button"));
        Assert.False(window.Visible);

        ColorAll(parts, p => p.CorrectColor);
        Assert.Equal(1, Sounds("correct"));
        // Refresh whitens every part; coloring the page again gives the second correct sound.
        Press(Gui("RefreshButton"));
        Assert.All(parts, p => Assert.Equal(Colors.White, p.Modulate));
        ColorAll(parts, p => p.CorrectColor);
        Assert.Equal(2, Sounds("correct"));

        // A free page passes above 78% correct parts (7 of 9 fail, 8 pass), and shows no ad.
        int ads = adMob.FullScreenAdsShown;
        // The next page is the free one, which has no help button.
        Press(Gui("NextButton"));
        Run(1f / 60);
        Assert.False(help.Visible);
        parts = Parts();
        // On the free page every part wants red. After seven parts the sound count is still 2.
        ColorAll(parts.Take(7), p => Red);
        Assert.Equal(2, Sounds("correct"));
        ColorAll(parts.Skip(7).Take(1), p => Red);
        Assert.Equal(3, Sounds("correct"));
        Assert.Equal(ads, adMob.FullScreenAdsShown);

        // Android does not sell unlockColoring, so the other categories are open there.
        Press(Gui("PrevButton"));
        // Two steps back land on a flags page, so flags are not skipped as locked on Android.
        Press(Gui("PrevButton"));
        Assert.Equal("flags/SolomonIslands", Current(ColoringGameScene.coloringDirs));
    }

    [Fact]
    public void ColoringCategoriesAreLockedWhereColoringIsSold()
    {
        // Switches the platform so the gallery uses the products sold on iOS.
        OS.PlatformName = "iOS";
        OpenGallery("coloringGame/ColoringGalleryScene.tscn");
        Assert.False(Locked("world", 6));
        Assert.True(Locked("animals", 0) && Locked("flags", 0));
        PressLockedAndPassCheck(Grid("animals").GetChild(0));

        // Thumbnail 6 of world is Antarctica; Next and Prev move between it and Europe.
        Press(Grid("world").GetChild(6));
        Run(0.1f);
        Press(Gui("NextButton"));
        Assert.Equal("world/Europe", Current(ColoringGameScene.coloringDirs));
        Press(Gui("PrevButton"));
        Assert.Equal("world/Antarctica", Current(ColoringGameScene.coloringDirs));
    }

    [Fact]
    public void DifferencesAreFoundSavedAndShownDone()
    {
        var gallery = OpenGallery("differences/DifferencesGalleryScene.tscn");
        Assert.False(Done("animals", 1));
        Press(Grid("animals").GetChild(1));
        Run(0.1f);
        Assert.Equal(Scenes + "differences/DifferencesGameScene.tscn", CurrentScene);
        var marks = Marks();
        Assert.All(marks, m => Assert.True(m.IsHidden()));
        // A disabled progress button marks a difference not yet found.
        Assert.Equal(new[] { true, true, true }, Icons());

        var hint = (HintAnimation)Gui("DifferencePage/ImagesClippingContainer/ZoomContainer/Hint");
        Press(Gui("HintButton"));
        Assert.True(hint.Visible);
        // After 3 s the hint's sprite sits on the first mark, whose centre x is 120; 5 s later the
        // hint is hidden.
        Run(3);
        Assert.True(HintAt(hint, 120));
        Run(5);
        Assert.False(hint.Visible);

        // The second tap on a mark already found adds nothing, and (50, 400) hits no mark, so only
        // one correct sound plays.
        Tap(new Vector2(120, 120));
        Tap(new Vector2(120, 120));
        Tap(new Vector2(50, 400));
        Assert.Equal(new[] { false, true, true }, Icons());
        Assert.Equal(new[] { false, true, true }, marks.Select(m => m.IsHidden()));
        Assert.Equal(1, Sounds("correct"));
        Press(Gui("HintButton"));
        Run(3);
        // The next hint goes to the first mark not found, at x 270.
        Assert.True(HintAt(hint, 270));

        // Taps mark 1's copy, 600 px to the right, then mark 2. The last find plays game_ended
        // once and asks for one ad.
        Tap(new Vector2(270 + 600, 120));
        Tap(new Vector2(420, 120));
        Assert.Equal(new[] { false, false, false }, Icons());
        Assert.Equal(1, Sounds("game_ended"));
        Assert.Equal(1, adMob.FullScreenAdsShown);

        LeaveAndReadBack(gallery, typeof(DifferencesGameStorage), "savedDifferences", 0.1f);
        Assert.True(Done("animals", 1));
        Assert.False(Done("animals", 0));
    }

    [Fact]
    public void DifferencesProgressResetAndLockedCategories()
    {
        OpenGallery("differences/DifferencesGalleryScene.tscn");
        Assert.True(Locked("countries", 0));
        Assert.False(Locked("animals", 14));
        // countries is locked while animals thumbnail 14 is open.
        PressLockedAndPassCheck(Grid("countries").GetChild(0));

        // Thumbnail 14 of animals is Wolf; Next goes to Beaver.
        Press(Grid("animals").GetChild(14));
        Run(0.1f);
        var scene = tree.CurrentScene;
        Tap(new Vector2(120, 120));
        Press(Gui("NextButton"));
        Run(1f / 60);
        Assert.Equal("animals/Beaver", Current(DifferencesGameScene.differenceDirs));
        // A page opened fresh shows no differences found.
        Assert.Equal(new[] { true, true, true }, Icons());
        Press(Gui("PrevButton"));
        Run(1f / 60);
        Assert.Equal("animals/Wolf", Current(DifferencesGameScene.differenceDirs));
        // Back on Wolf, mark 0 is still found.
        Assert.Equal(new[] { false, true, true }, Marks().Select(m => m.IsHidden()));
        Assert.Equal(new[] { false, true, true }, Icons());

        Press(Gui("RefreshButton"));
        Assert.All(Marks(), m => Assert.True(m.IsHidden()));
        Assert.Equal(new[] { true, true, true }, Icons());

        // With countries unlocked, the page after Wolf is countries/Cuba instead of Beaver.
        billing.AddOwnedProduct("unlock_differences");
        IapManager.GetInstance(scene).RestorePurchases();
        Press(Gui("NextButton"));
        Assert.Equal("countries/Cuba", Current(DifferencesGameScene.differenceDirs));
        Press(Gui("PrevButton"));
        // Back on Wolf, the refresh done earlier left every mark hidden.
        Run(1f / 60);
        Assert.All(Marks(), m => Assert.True(m.IsHidden()));
    }

    // Scenes and pages as their scene files would hold them.

    /// <summary>Leaves the page; the gallery reads the progress saved on leaving back from the file.</summary>
    private void LeaveAndReadBack(string gallery, Type storage, string cache, float seconds)
    {
        // Exit, one frame, then the cache is cleared before the gallery's time runs, so it must
        // read the file.
        Press(Gui("ExitButton"));
        Run(1f / 60);
        SetStatic(storage, cache, null);
        Run(seconds);
        Assert.Equal(gallery, CurrentScene);
    }

    private static void RegisterPages(GalleryDir dir, Func<Node> page) =>
        dir.GetSubDirs().SelectMany(s => s.elementPaths).ToList().ForEach(path => PackedScene.Register(path, page));

    private static Node Build(Node scene, string path, Node leaf)
    {
        Node node = scene;
        foreach (var step in path.Split('/'))
        {
            // Steps the game looks up by type get that type; every other step gets a plain
            // Control. Each step becomes the parent of the next.
            var child = step == "GuiLayer" ? new CanvasLayer() : step == "DifferencePage" ? new DifferencePage()
                : step == "ZoomContainer" ? new ZoomedContainer() : step == "Hint" ? new HintAnimation() : (Node)new Control();
            child.Name = step;
            node.AddChild(child);
            node = child;
        }
        node.AddChild(leaf);
        return scene;
    }

    /// <summary>An outline at (300, 200) and two pieces at (300, 200) and (500, 200).</summary>
    private static Node PuzzlePage()
    {
        var page = new PuzzleContainer();
        // The 300 px outline spans x 300 to 600, covering both piece homes.
        page.AddChild(new TextureRect { Name = "Outline", RectPosition = new Vector2(300, 200), RectSize = new Vector2(300, 100) });
        for (int i = 0; i < 2; i++)
        {
            var piece = new PuzzleRect { RectPosition = new Vector2(300 + 200 * i, 200), RectSize = new Vector2(40, 40) };
            piece.Set("PartId", i);
            page.AddChild(piece);
        }
        return page;
    }

    /// <summary>Parts 50 px wide in a row from (100, 100), red and blue in turn; colors red and blue.</summary>
    private static Node ColoringPage(bool free, int partCount, bool help)
    {
        var page = new ColoringPage();
        page.Set("AvailableColors", new Godot.Collections.Array<Color> { Red, Blue });
        page.Set("canBeColoredFreely", free);
        for (int i = 0; i < partCount; i++)
        {
            // Parts are 60 px apart and 50 px wide, so part i has its centre at (125 + 60i, 125).
            var part = new ColorRectangle { RectPosition = new Vector2(100 + 60 * i, 100), RectSize = new Vector2(50, 50) };
            part.Set("PartId", i);
            // On a free page every part wants red; otherwise even parts want red and odd parts
            // blue.
            part.Set("CorrectColor", i % 2 == 0 || free ? Red : Blue);
            page.AddChild(part);
        }
        if (help)
        {
            // Covers (90, 90) to (130, 130), which includes part 0's centre.
            page.AddChild(new ColoringHelpWindow { Name = "HelpWindow", Visible = false, RectPosition = new Vector2(90, 90), RectSize = new Vector2(40, 40) });
        }
        return page;
    }

    /// <summary>Three marks 40 px wide at (100, 100), (250, 100), (400, 100), their copies 600 px right.</summary>
    private static Node DifferencesPage()
    {
        var page = new Control();
        for (int i = 0; i < 3; i++)
        {
            // Mark centres are at x 120, 270 and 420, the points the tests tap and HintAt checks.
            var mark = new DifferenceMark { RectPosition = new Vector2(100 + 150 * i, 100), RectSize = new Vector2(40, 40) };
            mark.Set("PartId", i);
            // The copy is 600 px right: mark 1's copy spans x 850 to 890, where the tap at 870
            // lands.
            mark.AddChild(new TextureRect { Name = "SecondMark", RectPosition = new Vector2(600, 0) });
            page.AddChild(mark);
        }
        return page;
    }

    // Playing.

    private string OpenGallery(string path)
    {
        tree.ChangeScene(Scenes + path);
        Run(1f / 60);
        ((ProtectionPanel)Gui("ProtectionPanel")).Visible = false;
        Run(1);
        return CurrentScene;
    }

    private Node Grid(string category) => Gui("ScrollContainer/VBoxContainer/" + category);

    private bool Done(string category, int i) => Grid(category).GetChild(i).GetNode<TextureRect>("DoneIcon").Visible;

    private bool Locked(string category, int i) => Grid(category).GetChild(i).GetNode<TextureRect>("LockedIcon").Visible;

    private static void Press(Node button) => button.EmitSignal("pressed");

    private Node Gui(string path) => tree.CurrentScene.GetNode<Node>("GuiLayer/" + path);

    /// <summary>A locked page opens the parents' check; its right answer opens the parents' menu.</summary>
    private void PressLockedAndPassCheck(Node button)
    {
        // The gallery must stay open with its check panel shown. A right answer logs the parents'
        // menu, then the gallery is opened again by its path relative to Scenes.
        string scene = CurrentScene;
        Press(button);
        Run(0.1f);
        Assert.Equal(scene, CurrentScene);
        var panel = (ProtectionPanel)Gui("ProtectionPanel");
        Assert.True(panel.Visible);
        Answer(panel, true);
        Assert.Contains("[scene] " + Scenes + "ForParentsMenu.tscn", Log);
        OpenGallery(scene.Substring(Scenes.Length));
    }

    private void Tap(Vector2 at)
    {
        // Press and release with touch index 0 at the same point.
        tree.Input(new InputEventScreenTouch { Index = 0, Position = at, Pressed = true });
        tree.Input(new InputEventScreenTouch { Index = 0, Position = at, Pressed = false });
    }

    /// <summary>Drags a piece by its centre so that its corner ends at the given point.</summary>
    private void Drag(Control piece, Vector2 to)
    {
        var half = piece.RectSize / 2;
        // Grabbed at its centre and released with the centre at to + half, so the corner ends at
        // to.
        tree.Input(new InputEventScreenTouch { Index = 0, Position = piece.RectGlobalPosition + half, Pressed = true });
        tree.Input(new InputEventScreenDrag { Index = 0, Position = to + half });
        tree.Input(new InputEventScreenTouch { Index = 0, Position = to + half, Pressed = false });
    }

    private static Vector2 Center(Control c) => c.RectGlobalPosition + c.RectSize / 2;

    private static string Current(GalleryDir dir) => dir.GetCurrentSubDir() + "/" + dir.GetCurrentElement();

    /// <summary>
    /// Each occurrence in the log adds one piece to the split, so n sounds give n + 1 pieces.
    /// </summary>
    private int Sounds(string name) => Log.Split("sounds/" + name + ".mp3").Length - 1;

    private ColoringPage Page() => Gui(".").GetChildren().OfType<ColoringPage>().Single();

    private List<ColoringPart> Parts() => Page().GetChildren().OfType<ColoringPart>().ToList();

    private List<ColoredPencil> Pencils() => Gui("PencilPanel/PencilContainer").GetChildren().OfType<ColoredPencil>().ToList();

    /// <summary>Chooses the pencil of the part's wanted color and taps the part.</summary>
    private void ColorAll(IEnumerable<ColoringPart> parts, Func<ColoringPart, Color> color)
    {
        foreach (var part in parts)
        {
            // The random pencil is excluded because its color changes; the first pencil whose
            // color for this page matches the wanted one is used.
            Press(Pencils().First(p => !(p is RandomColoredPencil) && p.GetColor(Page()) == color(part)));
            Tap(Center(part));
        }
    }

    /// <summary>
    /// True when the hint's first child is within 0.01 px of (x, 120).
    /// </summary>
    private static bool HintAt(Node hint, float x) => hint.GetChild<Control>(0).RectPosition.DistanceTo(new Vector2(x, 120)) < 0.01f;

    /// <summary>
    /// The page is the last Control under ZoomContainer that is not the hint, and its marks are
    /// returned.
    /// </summary>
    private List<DifferenceMark> Marks() =>
        Gui("DifferencePage/ImagesClippingContainer/ZoomContainer").GetChildren()
            .OfType<Control>().Where(c => !(c is HintAnimation)).Last().GetChildren().OfType<DifferenceMark>().ToList();

    private bool[] Icons() =>
        Gui("DifferencePage/ProgressContainer").GetChildren().OfType<TextureButton>().Select(b => b.Disabled).ToArray();
}
