/*
 * Plays whole board games through touch events and button signals, then checks what each game
 * leaves behind: the saved best score, the one ad request, the summary panel's stars, and where
 * its next and home buttons lead. StartLevel writes the shared level choice and pushes the choice
 * scene before opening the game, so the summary's home button has a scene to return to. Flip,
 * DropOnMain, Connect and Drag turn a player's move into input events followed by a short Run, so
 * the next assertion sees the move's result. The ad tests count the AdMob plugin's requests while
 * changing what the billing plugin holds, then restore purchases so the managers read it.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

/// <summary>
/// Memory, shape matching and item matching played to their end (DESIGN.md jobs 5, 6, 7), the ad
/// asked for after a game and its removal by purchase, and the summary's next level.
/// </summary>
public class BoardGameTests : GameTest
{
    [Fact]
    public void MemoryPairsUncoveredToTheEnd()
    {
        var scene = StartLevel<MemoryGameScene>(GameType.memory, QuizElement.flag, 0);
        // Cards are grouped by the picture they show, so each group should be exactly one pair.
        var pairs = scene.GetNode<Control>("GuiLayer/ButtonContainer").GetChildren().OfType<MemoryButton>()
            .GroupBy(card => card.GetResourceString()).ToList();
        // Europe's 6 to 11 flags give a 4x3 board, every picture on two cards.
        Assert.Equal(6, pairs.Count);
        Assert.All(pairs, pair => Assert.Equal(2, pair.Count()));

        // Cards from two different pairs: turning both is a mismatch and counts as one error. The
        // second attempt below is another, which gives errors: 2 at the end.
        MemoryButton first = pairs[0].First(), other = pairs[1].First();
        Flip(first);
        Flip(other);
        // The mismatched second card stays face up until the player touches the screen.
        Assert.True(other.GetNode<TextureRect>("MainTexture").Visible);
        tree.Input(new InputEventScreenTouch { Pressed = true });
        Run(0.6f);
        Assert.False(first.GetNode<TextureRect>("MainTexture").Visible);
        Assert.False(other.GetNode<TextureRect>("MainTexture").Visible);
        // The second card pressed while the first still turns: the pair is compared once.
        first.EmitSignal("button_up");
        // 0.1 s is less than Flip's 0.6 s, so the first card is still turning when the second is
        // pressed.
        Run(0.1f);
        Flip(other);
        tree.Input(new InputEventScreenTouch { Pressed = true });
        Run(0.6f);

        // The mismatches above left every card face down, so all six pairs are found here, pair by
        // pair.
        foreach (var pair in pairs)
        {
            Flip(pair.First());
            Flip(pair.Last());
        }
        Assert.Contains("[sound] res://resources/sounds/game_ended.mp3", Log);
        // Gives the end of the game time to reach the summary panel.
        Run(6f);
        AssertGameEnded(scene, score: 6, errors: 2, stars: 3);
    }

    [Fact]
    public void ShapeMatchingPicturesDroppedOnTheirShapes()
    {
        var scene = StartLevel<ShapeMatchingGameScene>(GameType.shapeMatching, QuizElement.country, 0);
        Run(1f / 60); // the shapes are set up deferred
        var gui = scene.GetNode<CanvasLayer>("GuiLayer");
        var shapes = gui.GetChildren().OfType<ItemShape>().ToList();
        // Gives the shapes a fixed size so that DropOnMain can aim at their centre.
        shapes.ForEach(shape => shape.RectSize = new Vector2(200, 200));
        // The strip below the shapes, its pictures laid out in a row as the HBoxContainer would.
        var strip = gui.GetNode<ScrollContainer>("ScrollContainer");
        // Places the strip at y 560, below the 200 px shapes.
        strip.RectPosition = new Vector2(0, 560);
        strip.RectSize = new Vector2(1280, 120);
        var pictures = strip.GetNode<HBoxContainer>("ItemContainer").GetChildren().OfType<ItemToMatch>().ToList();
        Assert.Equal(shapes.Count, pictures.Count);
        for (int i = 0; i < pictures.Count; i++)
        {
            // Pictures are 100 px apart with 90 px textures, so DropOnMain's +45, +45 grabs each
            // one by its texture's centre.
            pictures[i].RectPosition = new Vector2(i * 100, 0);
            pictures[i].GetNode<TextureRect>("ShapeTexture").RectSize = new Vector2(90, 90);
        }
        // The visible shape drawn at the largest scale is taken as the one in the middle.
        ItemShape Main() => shapes.Where(s => s.Visible).OrderByDescending(s => s.RectScale.x).First();
        ItemToMatch PictureOf(ItemShape shape) => pictures.First(p => p.GetResourceTextureName() == shape.GetResourceTextureName());

        // A picture belonging to another shape: the drop plays try_again, the picture stays
        // visible and returns to its place. This is the one error in errors: 1.
        var wrong = pictures.First(p => p != PictureOf(Main()));
        Vector2 home = wrong.RectPosition;
        DropOnMain(wrong, Main());
        Assert.Contains("try_again.mp3", Log);
        Assert.True(wrong.Visible);
        Assert.Equal(home, wrong.RectPosition);

        for (int i = 0; i < shapes.Count; i++)
        {
            var main = Main();
            var picture = PictureOf(main);
            DropOnMain(picture, main);
            Assert.False(picture.Visible);
            Assert.True(main.GetNode<TextureRect>("ItemTexture").Visible);
            // No swipe after the last shape, because there is no next one to bring in.
            if (i < shapes.Count - 1)
            {
                // Swipe left over the shapes: the next shape comes to the middle.
                tree.Input(new InputEventScreenTouch { Pressed = true, Position = new Vector2(900, 250) });
                tree.Input(new InputEventScreenTouch { Pressed = false, Position = new Vector2(600, 250) });
                Run(0.7f);
                Assert.NotSame(main, Main());
            }
        }
        // After 5 s every shape is hidden. The score is the shape count, with one error and two
        // stars.
        Run(5f);
        Assert.All(shapes, shape => Assert.False(shape.Visible));
        AssertGameEnded(scene, score: shapes.Count, errors: 1, stars: 2);
    }

    [Fact]
    public void ItemMatchingLinesDrawnBetweenMatchingItems()
    {
        // The scene file gives the item panel its place and size.
        PackedScene.Register(Scenes + "itemMatching/ItemMatchingGameScene.tscn", () =>
        {
            var gameScene = new ItemMatchingGameScene();
            var gui = new CanvasLayer { Name = "GuiLayer" };
            var panel = new Panel { Name = "ItemPanel", RectPosition = new Vector2(340, 40) };
            panel.AddChild(new Control { Name = "Container", RectSize = new Vector2(600, 640) });
            gui.AddChild(panel);
            gameScene.AddChild(gui);
            return gameScene;
        });
        var scene = StartLevel<ItemMatchingGameScene>(GameType.itemMatching, QuizElement.flag, 0);
        var items = scene.GetNode<Control>("GuiLayer/ItemPanel/Container").GetChildren().OfType<MatchItem>().ToList();
        // Items at x 0 form the left column; every other item is in the right column.
        var left = items.Where(item => item.RectPosition.x == 0).ToList();
        var right = items.Except(left).ToList();
        Assert.Equal(5, left.Count);
        Assert.Equal(5, right.Count);
        // matchedLines is read by name. Its keys are right-hand connector positions and its values
        // are left-hand ones, as checked in the loop below.
        var lines = (Dictionary<Vector2, Vector2>)scene.GetNode<LinesNode>("LinesNode").Get("matchedLines");

        // A connection between items with different match ids draws no line and matches nothing.
        // It is the error in errors: 1.
        Connect(left[0], right.First(r => r.GetMatchId() != left[0].GetMatchId()));
        Assert.Empty(lines);
        Assert.DoesNotContain(items, item => item.IsAlreadyMatched());

        foreach (var item in left)
        {
            // Single: each left item must have exactly one right partner with its match id.
            var partner = right.Single(r => r.GetMatchId() == item.GetMatchId());
            Connect(item, partner);
            Assert.True(item.IsAlreadyMatched() && partner.IsAlreadyMatched());
            Assert.Equal(item.GetConnectorPosition(), lines[partner.GetConnectorPosition()]);
        }
        Assert.Equal(5, lines.Count);
        Run(5f);
        AssertGameEnded(scene, score: 5, errors: 1, stars: 2);

        // A region with fewer than three flags (Antarctica has none) gives as many pairs as flags.
        GameChooseScene.SharedInfo.gameMode = new GameMode(GameType.itemMatching, QuizElement.flag, RegionFlag.antarctica, QuizFlag.useInGame);
        // Open builds the scene from the factory registered above, so anything in the container
        // must have been added by the game.
        scene = Open<ItemMatchingGameScene>("itemMatching/ItemMatchingGameScene.tscn");
        Assert.Empty(scene.GetNode<Control>("GuiLayer/ItemPanel/Container").GetChildren());
    }

    [Fact]
    public void AdChanceAndItsRemovalByPurchase()
    {
        var ads = AdsManager.GetInstance(tree.Root);
        var iap = IapManager.GetInstance(tree.Root);
        // Counts how many of the given number of calls reached the plugin as an ad request.
        int Asked(float chance, int games)
        {
            int before = adMob.FullScreenAdsShown;
            for (int i = 0; i < games; i++)
            {
                ads.ShowFullScreenAd(chance);
            }
            return adMob.FullScreenAdsShown - before;
        }

        // At 0.92 about 184 of 200 calls are expected to ask. 170 to 199 allows for chance, but
        // not for every call asking.
        Assert.InRange(Asked(0.92f, 200), 170, 199);
        Assert.Equal(0, Asked(0f, 50));

        // Either product removes the ads.
        foreach (string sku in new[] { "remove_ads", "unlock_all" })
        {
            billing.AddOwnedProduct(sku);
            // The billing plugin answers its query at once, so after this call the manager already
            // knows what is owned.
            iap.RestorePurchases();
            Assert.Equal(0, Asked(0.92f, 50));
            // Refunded: ads again.
            billing.RemoveOwnedProduct(sku);
            iap.RestorePurchases();
            // 40 to 50 of 50, around the expected 46.
            Assert.InRange(Asked(0.92f, 50), 40, 50);
        }
        // Another product does not remove the ads.
        billing.AddOwnedProduct("unlock_foods");
        iap.RestorePurchases();
        Assert.InRange(Asked(0.92f, 50), 40, 50);
    }

    [Fact]
    public void NextLevelSkipsUnpurchasedLevels()
    {
        // The last famous-place memory level is followed only by food levels.
        var last = GameModeManager.GetGameModes(GameType.memory, QuizElement.famousPlace).Last();
        // Index -1 picks the last mode, as StartLevel counts back from the end.
        var scene = StartLevel<MemoryGameScene>(GameType.memory, QuizElement.famousPlace, -1);
        // Without the food levels bought, Next returns to the level choice and the chosen mode
        // stays the last one.
        scene.GetNode<TextureButton>("GuiLayer/SummaryPanel/NextButton").EmitSignal("pressed");
        Assert.EndsWith("[scene] " + ChooseScene, Log.Trim());
        Assert.Equal(last.GetModeId(), GameChooseScene.SharedInfo.gameMode.GetModeId());

        // After the food levels are restored as bought, Next opens a new memory scene on the first
        // food level.
        billing.AddOwnedProduct("unlock_foods");
        IapManager.GetInstance(tree.Root).RestorePurchases();
        scene = StartLevel<MemoryGameScene>(GameType.memory, QuizElement.famousPlace, -1);
        scene.GetNode<TextureButton>("GuiLayer/SummaryPanel/NextButton").EmitSignal("pressed");
        Run(1f / 60);
        Assert.Equal(Scenes + "memoryGame/MemoryGameScene.tscn", CurrentScene);
        Assert.NotSame(scene, tree.CurrentScene);
        var food = GameModeManager.GetGameModes(GameType.memory, QuizElement.food)[0];
        Assert.Equal(food.GetModeId(), GameChooseScene.SharedInfo.gameMode.GetModeId());
    }

    /// <summary>
    /// Chooses a level as the level choice does (index -1 is the last) and opens its game; the
    /// level choice is on the scene stack below it.
    /// </summary>
    private T StartLevel<T>(uint gameType, uint quizElement, int index) where T : GameScene
    {
        var modes = GameModeManager.GetGameModes(gameType, quizElement);
        GameChooseScene.SharedInfo.gameType = gameType;
        // A negative index counts from the end: with 10 modes, -1 gives 9.
        GameChooseScene.SharedInfo.gameMode = modes[index < 0 ? modes.Count + index : index];
        // Cleared so that AssertGameEnded's wasBestScore check reflects only this game.
        GameChooseScene.SharedInfo.wasBestScore = false;
        // Pushed so that the summary's home button can go back to the level choice.
        SceneManager.GetSceneManager().PushScene(ChooseScene);
        var scene = Open<T>(GameTypeWrapper.GetWrapper(gameType).GetGameSceneName());
        scene.GetNode<SummaryPanel>("GuiLayer/SummaryPanel").Visible = false; // as its scene file has it
        return scene;
    }

    private void Flip(MemoryButton card)
    {
        // Emits button_up, the signal the card reacts to. 0.6 s lets the card finish turning; the
        // mismatch test uses 0.1 s to press while a card is mid-turn.
        card.EmitSignal("button_up");
        Run(0.6f);
    }

    private void DropOnMain(ItemToMatch picture, ItemShape main)
    {
        // (45, 45) is the centre of the 90 x 90 texture set in the shape test.
        Vector2 from = picture.GetNode<TextureRect>("ShapeTexture").GetGlobalRect().Position + new Vector2(45, 45);
        Vector2 to = main.GetGlobalRect().Position + main.RectSize / 2;
        Drag(from, to);
    }

    private void Connect(MatchItem from, MatchItem to)
    {
        // Drags from the centre of one item to the centre of the other.
        Drag(from.GetGlobalRect().Position + from.RectSize / 2, to.GetGlobalRect().Position + to.RectSize / 2);
    }

    private void Drag(Vector2 from, Vector2 to)
    {
        // Press, two drag events (the midpoint, then the target) and release, followed by 0.1 s
        // for the game to respond.
        tree.Input(new InputEventScreenTouch { Pressed = true, Position = from });
        tree.Input(new InputEventScreenDrag { Position = (from + to) / 2 });
        tree.Input(new InputEventScreenDrag { Position = to });
        tree.Input(new InputEventScreenTouch { Pressed = false, Position = to });
        Run(0.1f);
    }

    /// <summary>
    /// The score saved as best score (read back from its file), one ad asked for, the summary's
    /// stars; then its next button opens the next level and that one's home button the level choice.
    /// </summary>
    private void AssertGameEnded(GameScene scene, int score, int errors, int stars)
    {
        GameMode mode = GameChooseScene.SharedInfo.gameMode;
        Assert.True(GameChooseScene.SharedInfo.wasBestScore);
        // Clearing the cache makes GetGameScore read the score back from its file.
        SetStatic(typeof(GameScoreStorage), "scores", null);
        GameScore saved = GameScoreStorage.GetGameScore(mode.GetModeId());
        // In these games the maximum score equals the score reached.
        Assert.Equal((score, errors, score), (saved.score, saved.errors, saved.maxScore));
        Assert.Equal(1, adMob.FullScreenAdsShown);

        var panel = scene.GetNode<SummaryPanel>("GuiLayer/SummaryPanel");
        Assert.True(panel.Visible);
        // Stars are read right, middle, left, and a star at full scale counts as shown: with stars
        // 2 the expected flags are true, true, false.
        var shown = new[] { "StarRight", "StarMiddle", "StarLeft" }.Select(star => panel.GetNode<TextureRect>(star).RectScale == Vector2.One);
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i < stars), shown);

        panel.GetNode<TextureButton>("NextButton").EmitSignal("pressed");
        Run(2f / 60);
        // Index 1 is the next level, because every board test starts at index 0.
        var next = GameModeManager.GetGameModes(mode.GetGameType(), mode.GetQuizElement())[1];
        Assert.Equal(next.GetModeId(), GameChooseScene.SharedInfo.gameMode.GetModeId());
        // The same scene file is open again, but as a new instance.
        Assert.Equal(scene.Filename, CurrentScene);
        Assert.NotSame(scene, tree.CurrentScene);

        // Home on the new scene's panel returns to the choice scene that StartLevel pushed.
        tree.CurrentScene.GetNode<TextureButton>("GuiLayer/SummaryPanel/HomeButton").EmitSignal("pressed");
        Assert.EndsWith("[scene] " + ChooseScene, Log.Trim());
    }
}
