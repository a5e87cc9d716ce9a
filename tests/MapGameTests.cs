/*
 * Tests that play the map games through whole rounds. The constructor registers hand-built scene
 * factories, and the tests open them with Open. They then feed touch taps, wheel events and frame
 * steps to the tree and check covered state, sounds in Log, saved scores and panel positions. Tap
 * turns a map position into a screen position through the map's camera, so it works on a whole
 * scene or on a bare MapLayer. Map builds the MapNode with hidden sprites of each requested kind,
 * and the scenes choose their active elements from it.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Xunit;

/// <summary>
/// The games on the map (DESIGN.md jobs 4, 8, 9, 10) played on a map that holds its sprites as the
/// scene files would; the map's selection rules and the wheel zoom kept within its bounds.
/// </summary>
public class MapGameTests : GameTest
{
    /// <summary>
    /// Each factory is a lambda that runs when the scene is changed to, so the find scene's map is
    /// built for whatever SharedInfo.gameMode holds at that moment, not at construction.
    /// </summary>
    public MapGameTests()
    {
        // The scene files: the map with its sprites, and the parts that the scenes enumerate.
        PackedScene.Register(Scenes + "findGame/FindGameScene.tscn", () => With(new FindGameScene(),
            Map(GameChooseScene.SharedInfo.gameMode.GetQuizElement()), Gui(new SummaryPanel { Name = "SummaryPanel", Visible = false })));
        // Four answer buttons, Answer0 to Answer3, under ButtonsContainer; the map holds only
        // countries.
        PackedScene.Register(Scenes + "fourAnswers/FourAnswersScene.tscn", () => With(new FourAnswersScene(), Map(QuizElement.country),
            Gui(With(new Control { Name = "ButtonsContainer" }, Enumerable.Range(0, 4).Select(i => new QuestionButton { Name = "Answer" + i }).ToArray()))));
        // Only the map is given; the balloons come from the registered Balloon.tscn and are looked
        // up as the scene's own children by Balloons.
        PackedScene.Register(Scenes + "travelGame/TravelGameScene.tscn", () => With(new TravelGameScene(), Map(QuizElement.country)));
        // The balloon's line starts at its basket; the boundary is what a tap selects.
        PackedScene.Register(Scenes + "travelGame/Balloon.tscn", () => With(new Balloon(),
            new Line2D { Name = "DestinationLine", Points = new[] { new Vector2(0, 30), new Vector2(0, 30) } },
            new Polygon2D { Name = "Boundary", Polygon = new[] { new Vector2(-30, -40), new Vector2(30, -40), new Vector2(30, 40), new Vector2(-30, 40) } }));
        // The map holds four kinds at once. Five mode buttons carry quizElement 1 to 5, cast from
        // the loop index. The panel starts at x -400, its own width, so it is fully off screen.
        PackedScene.Register(Scenes + "viewMap/ViewMapScene.tscn", () => With(new ViewMapScene(),
            Map(QuizElement.flag, QuizElement.famousPlace, QuizElement.animal, QuizElement.food),
            Gui(With(new UpperPanel { Name = "UpperPanel" }, With(new CenterContainer { Name = "CenterContainer" }, With(new HBoxContainer { Name = "HBoxContainer" },
                Enumerable.Range(1, 5).Select(qe => new MapModeButton { Name = "Mode" + qe, quizElement = (QuizElementEnum)qe }).ToArray()))),
                new MapElementPanel { Name = "MapElementPanel", RectSize = new Vector2(400, 720), RectPosition = new Vector2(-400, 0) })));
    }

    [Fact]
    public void FindOnMapPlayedToItsEndWithOneWrongTap()
    {
        var modes = GameModeManager.GetGameModes(GameType.findOnMap, QuizElement.flag);
        GameMode oceania = modes.Single(mode => mode.GetRegionFlag() == RegionFlag.oceania);
        (GameChooseScene.SharedInfo.gameType, GameChooseScene.SharedInfo.gameMode) = (GameType.findOnMap, oceania);
        // Pushed first so that the Home button, pressed at the end, has the choose scene to go
        // back to; the final assert expects it as the last scene change.
        SceneManager.GetSceneManager().PushScene(ChooseScene);
        var scene = Open<FindGameScene>("findGame/FindGameScene.tscn");
        var question = scene.GetNode<Label>("GuiLayer/FindPanel/MagnifierTexture/ChatBubble/QuestionLabel");
        // Australia, New Zealand and Papua New Guinea, covered.
        var places = Active(scene);
        Assert.Equal(3, places.Count(place => place.IsCovered()));

        // A local function, so it reads the question label anew on each call as the asked place
        // changes from round to round.
        MapElement Asked() => places.Single(place => question.Text == "FIND: " + place.GetPlaceName());
        Run(3f);
        // Any covered place other than the one asked, tapped to make the single error.
        MapElement wrong = places.First(place => place != Asked());
        Tap(scene, wrong.GlobalPosition);
        Assert.Contains("[sound] res://resources/sounds/" + Language() + "/try_again.mp3", Log);
        // Half a second after the wrong tap the place shows its face, and by two seconds it is
        // covered again.
        Run(0.5f);
        Assert.False(wrong.IsCovered());
        Run(1.5f);
        Assert.True(wrong.IsCovered());

        // The three places, each answered right once, which ends the game.
        for (int round = 0; round < 3; round++)
        {
            MapElement asked = Asked();
            Tap(scene, asked.GlobalPosition);
            Run(0.5f);
            Assert.False(asked.IsCovered());
        }
        Assert.Contains("[sound] res://resources/sounds/game_ended.mp3", Log);
        Run(5f);

        Assert.True(GameChooseScene.SharedInfo.wasBestScore);
        // Clearing the cached scores makes GetGameScore read them back from the test's user
        // folder, so the check covers what was saved: score 3, 1 error, out of 3.
        SetStatic(typeof(GameScoreStorage), "scores", null);
        GameScore saved = GameScoreStorage.GetGameScore(oceania.GetModeId());
        Assert.Equal((3, 1, 3), (saved.score, saved.errors, saved.maxScore));
        Assert.Equal(1, adMob.FullScreenAdsShown);
        // One error in three rounds: two stars.
        var panel = scene.GetNode<SummaryPanel>("GuiLayer/SummaryPanel");
        Assert.True(panel.Visible);
        // A star counts as shown when its scale is One: right and middle shown, left not.
        Assert.Equal(new[] { true, true, false }, new[] { "StarRight", "StarMiddle", "StarLeft" }
            .Select(star => panel.GetNode<TextureRect>(star).RectScale == Vector2.One));

        // Next moves SharedInfo to the last mode of the list and opens the same scene file again
        // as a new instance; two frames let the change happen.
        panel.GetNode<TextureButton>("NextButton").EmitSignal("pressed");
        Run(2f / 60);
        Assert.Equal(modes.Last().GetModeId(), GameChooseScene.SharedInfo.gameMode.GetModeId());
        Assert.Equal(scene.Filename, CurrentScene);
        Assert.NotSame(scene, tree.CurrentScene);
        // Home on the new instance's panel returns to the choose scene pushed at the start.
        tree.CurrentScene.GetNode<TextureButton>("GuiLayer/SummaryPanel/HomeButton").EmitSignal("pressed");
        Assert.EndsWith("[scene] " + ChooseScene, Log.Trim());
    }

    [Fact]
    public void FourAnswersPlayedToItsEnd()
    {
        var scene = Open<FourAnswersScene>("fourAnswers/FourAnswersScene.tscn");
        var buttons = scene.GetNode("GuiLayer/ButtonsContainer").GetChildren().OfType<QuestionButton>().ToList();
        var camera = scene.GetNode<MapCamera>("MapNode/MapCamera");
        // Five places are active.
        Assert.Equal(5, Active(scene).Count);

        for (int round = 1; round <= 5; round++)
        {
            // The map is centred on the place asked for.
            MapElement asked = Active(scene).Single(place => place.GlobalPosition == camera.Position);
            Assert.True(asked.IsCovered());
            Assert.Equal(4, buttons.Select(Face).Distinct().Count());
            QuestionButton right = buttons.Single(button => Face(button) == asked.GetFaceTexture());
            // The first round presses a wrong button, which still uncovers the place; later rounds
            // press the right one.
            QuestionButton pressed = round == 1 ? buttons.First(button => button != right) : right;

            pressed.EmitSignal("pressed");
            Assert.Equal(round == 1 ? Colors.Red : Colors.Green, pressed.SelfModulate);
            // In round five the sound is not checked here; the game-ended sound is checked after
            // the loop.
            if (round < 5)
            {
                Assert.EndsWith(round == 1 ? "wrong.mp3" : "correct.mp3", Log.Trim());
            }
            Run(0.5f);
            Assert.False(asked.IsCovered());
            // The next question comes on the next tap, on a button or the map.
            if (round % 2 == 0)
            {
                pressed.EmitSignal("pressed");
            }
            else if (round < 5)
            {
                // 600 by 300 map units from the centre, away from the asked place.
                Tap(scene, camera.Position + new Vector2(600, 300));
            }
        }
        Assert.Contains("[sound] res://resources/sounds/game_ended.mp3", Log);
        Assert.All(Active(scene), place => Assert.False(place.IsCovered()));
        // Finished: a tap changes nothing.
        string log = Log;
        buttons[0].EmitSignal("pressed");
        Assert.Equal(log, Log);
    }

    [Fact]
    public void TravelBalloonSentOntoTheWrongAndThenTheRightPlace()
    {
        var scene = Open<TravelGameScene>("travelGame/TravelGameScene.tscn");
        var places = Active(scene);
        Assert.Equal(5, places.Count);
        Balloon balloon = Balloons(scene).Single();
        string flag = balloon.GetNode<Sprite>("Flag").Texture.ResourcePath;
        // The right place is the one whose flag file matches the balloon's flag texture.
        MapElement right = places.Single(place => flag == "res://resources/flags/" + place.GetNameAsFileName(".png"));
        // The nearest place more than 100 units away. The balloon's boundary spans only 60 by 80,
        // so the tap there cannot land on the balloon itself.
        MapElement wrong = places.Where(place => place != right && place.GlobalPosition.DistanceTo(balloon.Position) > 100)
            .OrderBy(place => place.GlobalPosition.DistanceTo(balloon.Position)).First();

        // The first tap picks the balloon and shows its highlight; the second sends it to the
        // tapped place.
        Tap(scene, balloon.Position);
        Assert.True(balloon.GetNode<Sprite>("Highlight").Visible);
        Tap(scene, wrong.GlobalPosition);
        Fly(balloon);
        Run(0.5f);
        Assert.False(wrong.IsCovered());
        Run(1.5f);
        Assert.True(wrong.IsCovered());
        // After a wrong landing the balloon is still shown and no correct sound is played.
        Assert.True(balloon.Visible);
        Assert.DoesNotContain("correct.mp3", Log);

        Tap(scene, balloon.Position);
        Tap(scene, right.GlobalPosition);
        Fly(balloon);
        // Counted before the frame in which the right landing is handled.
        int balloons = Balloons(scene).Count;
        Run(1f / 60);
        Assert.Contains("[sound] res://resources/sounds/correct.mp3", Log);
        Assert.False(balloon.Visible);
        // The next balloon is released at once.
        Assert.Equal(balloons + 1, Balloons(scene).Count);
        Run(0.5f);
        Assert.False(right.IsCovered());
    }

    [Fact]
    public void WorldMapShowsAPlacesPanelAndSwitchesKinds()
    {
        var scene = Open<ViewMapScene>("viewMap/ViewMapScene.tscn");
        var panel = scene.GetNode<MapElementPanel>("GuiLayer/MapElementPanel");
        var modeButtons = scene.GetNode("GuiLayer/UpperPanel/CenterContainer/HBoxContainer").GetChildren().OfType<MapModeButton>().ToList();
        // Mode1 is hidden and the other four are shown.
        Assert.Equal(new[] { false, true, true, true, true }, modeButtons.Select(button => button.Visible));
        var places = Active(scene);
        // At the start every active place is an uncovered country sprite.
        Assert.All(places, place => Assert.True(place is CountrySprite && !place.IsCovered()));

        MapElement france = places.Single(place => place.GetPlaceName() == "France");
        Tap(scene, france.GlobalPosition);
        Run(0.3f);
        // Within 0.3 seconds the panel has slid in to x 0.
        Assert.Equal(0, panel.RectPosition.x);
        Assert.Equal("France", panel.GetNode<Label>("NameLabel").Text);
        Assert.Same(france.GetFaceTexture(), panel.GetNode<TextureRect>("MainTexture").Texture);
        Assert.True(panel.GetNode<Control>("HelloButton").Visible);
        Assert.Equal("Bonjour", panel.GetNode<Label>("HelloButton/ChatBubble/Label").Text);
        Assert.Contains("[sound] res://resources/sounds/" + Language() + "/countries/france.mp3", Log);

        // A second tap on the same place slides the panel back out to -400.
        Tap(scene, france.GlobalPosition);
        Run(0.3f);
        Assert.Equal(-400, panel.RectPosition.x);

        MapModeButton animals = modeButtons.Single(button => button.quizElement == QuizElementEnum.animal);
        animals.EmitSignal("pressed");
        Assert.True(animals.GetNode<Panel>("Selection").Visible);
        Assert.False(modeButtons.Single(button => button.quizElement == QuizElementEnum.flag).GetNode<Panel>("Selection").Visible);
        // Switching kind hides the old places; Active is read again for the new ones.
        Assert.All(places, place => Assert.False(place.Visible));
        places = Active(scene);
        // Every world animal id gives one active animal sprite.
        Assert.Equal(Utils.GetMapElementsIds(QuizElement.animal, RegionFlag.world, true).Count, places.OfType<AnimalSprite>().Count());
        Tap(scene, places[0].GlobalPosition);
        Run(0.3f);
        Assert.Equal(places[0].GetPlaceName(), panel.GetNode<Label>("NameLabel").Text);
        // The hello button is shown for countries only.
        Assert.False(panel.GetNode<Control>("HelloButton").Visible);
    }

    [Fact]
    public void MapSelectionSecondSelectionAndDisabledSelection()
    {
        // The map alone, added to the root without a scene; Tap finds its camera directly.
        MapLayer map = Map(QuizElement.flag);
        tree.Root.AddChild(map);
        var heard = new Recorder();
        map.Connect("MapSelectedSignal", heard, nameof(Recorder.Map));
        map.Connect("MapElementSelectedSignal", heard, nameof(Recorder.Selected));
        map.Connect("MapElementSecondSelectedSignal", heard, nameof(Recorder.Second));
        var ids = new HashSet<int> { (int)CountryId.Germany, (int)CountryId.France, (int)CountryId.Spain };
        // Only the three ids become active: shown, covered and moved under the active elements
        // node.
        var active = map.SetupMapElements(QuizElement.flag, ids, true).Cast<MapElement>().ToList();
        Assert.Equal(3, active.Count(place => place.Visible && place.IsCovered() && place.GetParent() == map.GetActiveElementsNode()));
        MapElement Named(string name) => active.Single(place => place.GetPlaceName() == name);
        MapElement germany = Named("Germany"), france = Named("France"), spain = Named("Spain");
        // Germany lies partly under France, which comes after it and is drawn above it.
        germany.Position = france.Position + new Vector2(40, 0);

        // France sits 40 to the left of Germany, so 20 right of France's centre lies on both
        // 64-pixel sprites. France is drawn above Germany and wins the tap.
        Tap(map, france.Position + new Vector2(20, 0));
        Assert.Equal(new[] { "map", "selected France" }, heard.Take());
        // The selected place grows to 1.5 times its size.
        Assert.Equal(1.5f, france.Scale.x);
        // A tap on the place already selected raises the second-selection signal instead.
        Tap(map, france.Position);
        Assert.Equal(new[] { "map", "second France" }, heard.Take());
        // Germany+20 is France+60, past France's 32-pixel half width, so only Germany is hit.
        // France shrinks back to 1.
        Tap(map, germany.Position + new Vector2(20, 0));
        Assert.Equal(new[] { "map", "selected Germany" }, heard.Take());
        Assert.Equal(1f, france.Scale.x);
        // Chosen, Germany has grown and is drawn above France, now moved partly under it.
        france.Position = germany.Position + new Vector2(40, 0);
        // Germany+20 again lies on both, and this time the selected Germany wins.
        Tap(map, germany.Position + new Vector2(20, 0));
        Assert.Equal(new[] { "map", "second Germany" }, heard.Take());
        // A tap on no place clears the selection, reported as null.
        Tap(map, new Vector2(600, 300));
        Assert.Equal(new[] { "map", "selected none" }, heard.Take());
        Assert.Equal(1f, germany.Scale.x);

        // With selection disabled only the map signal is raised, and nothing grows.
        map.EnableSelection(false);
        Tap(map, spain.Position);
        Assert.Equal(new[] { "map" }, heard.Take());
        Assert.Equal(1f, spain.Scale.x);
    }

    [Fact]
    public void MouseWheelZoomKeptWithinItsBounds()
    {
        // No kinds: an empty map, used only for its camera.
        MapLayer map = Map();
        var container = new ZoomedContainer { RectSize = new Vector2(400, 300) };
        tree.Root.AddChild(map);
        tree.Root.AddChild(container);
        // One frame so the map and container are in the tree before positions are set.
        Run(1f / 60);
        var camera = map.GetNode<MapCamera>("MapCamera");
        // Both are first moved away, so the zoom must also pull them back within bounds.
        map.SetMapPosition(new Vector2(5000, 5000));
        container.RectPosition = new Vector2(300, 300);

        // Wheel down zooms out: the camera to 90% of the whole map, kept on the map; the container
        // to its size, within its 10 pixel margin.
        Wheel(ButtonList.WheelDown, 40);
        // min(2800/1280, 1600/720) = 2.1875, times 0.9 gives 1.96875.
        float widest = Mathf.Min(2800f / 1280, 1600f / 720) * 0.9f;
        Assert.Equal(widest, camera.Zoom.x, 4);
        // With that zoom the half view is 1260 by 708.75, so the camera stops at 1400-1260 = 140
        // and 800-708.75 = 91.25.
        Assert.Equal(1400 - widest * 640, camera.Position.x, 3);
        Assert.Equal(800 - widest * 360, camera.Position.y, 3);
        Assert.Equal(Vector2.One, container.RectScale);
        // The container stops at its size, at the 10-pixel margin.
        Assert.Equal(new Vector2(10, 10), container.RectPosition);

        // Wheel up zooms in: the camera to 0.3 at most, the container to twice its size.
        Wheel(ButtonList.WheelUp, 1);
        // One wheel step up multiplies the camera zoom by 0.95 and the container scale by 1.05.
        Assert.Equal(widest * 0.95f, camera.Zoom.x, 4);
        Assert.Equal(1.05f, container.RectScale.x, 4);
        // Sixty steps would reach about 0.09 and 18.7, so both stop at their limits, 0.3 and 2.
        Wheel(ButtonList.WheelUp, 60);
        Assert.Equal(new Vector2(0.3f, 0.3f), camera.Zoom);
        Assert.Equal(new Vector2(2, 2), container.RectScale);
    }

    private void Wheel(ButtonList button, int times)
    {
        for (int i = 0; i < times; i++)
        {
            // Each event sets only the button index.
            tree.Input(new InputEventMouseButton { ButtonIndex = (int)button });
        }
    }

    /// <summary>A finger put down and lifted where the camera shows the map position.</summary>
    private void Tap(Node scene, Vector2 mapPosition)
    {
        // The scene may be the MapLayer itself or hold one as MapNode.
        var camera = (scene as MapLayer ?? scene.GetNode<MapLayer>("MapNode")).GetNode<MapCamera>("MapCamera");
        // The camera transform undone: map minus camera, divided by zoom, plus half the root size.
        // At zoom 1 the camera's own point lands on the screen centre.
        Vector2 screen = (mapPosition - camera.GlobalPosition) / camera.Zoom + tree.Root.Size / 2;
        // Press and release at the same point make one tap.
        tree.Input(new InputEventScreenTouch { Pressed = true, Position = screen });
        tree.Input(new InputEventScreenTouch { Pressed = false, Position = screen });
    }

    /// <summary>Steps until the balloon has reached the point it was sent to.</summary>
    private void Fly(Balloon balloon)
    {
        var line = balloon.GetNode<Line2D>("DestinationLine");
        // At most 1800 steps, 30 seconds at 60 frames; it stops once the line's end is within one
        // pixel of its start.
        for (int i = 0; i < 60 * 30 && line.Points[1].DistanceTo(line.Points[0]) >= 1; i++)
        {
            tree.Step(1f / 60);
        }
    }

    /// <summary>
    /// The places the scene has made active, in child order.
    /// </summary>
    private static List<MapElement> Active(Node scene) =>
        scene.GetNode<MapLayer>("MapNode").GetActiveElementsNode().GetChildren().Cast<MapElement>().ToList();

    private static List<Balloon> Balloons(Node scene) => scene.GetChildren().OfType<Balloon>().ToList();

    private static string Language() => LanguageManager.GetCurrentLanguage().GetLanguageCode();

    private static Texture Face(QuestionButton button) => button.GetNode<TextureRect>("Texture").Texture;

    private static Node Gui(params Node[] children) => With(new CanvasLayer { Name = "GuiLayer" }, children);

    /// <summary>
    /// Returns the parent so trees can be built in one nested expression.
    /// </summary>
    private static Node With(Node parent, params Node[] children)
    {
        foreach (Node child in children)
        {
            parent.AddChild(child);
        }
        return parent;
    }

    /// <summary>
    /// The map as its scene holds it: every element of each kind that a game may ask for, hidden,
    /// a 64-pixel sprite with its Face, FaceInner (the picture of places, animals and foods) and
    /// Back, on a grid around the map's centre.
    /// </summary>
    private static MapLayer Map(params uint[] kinds)
    {
        var map = new MapLayer { Name = "MapNode" };
        foreach (uint kind in kinds)
        {
            // Each kind gets its own holder, named after its resource folder without the trailing
            // slash.
            var holder = new Node2D { Name = Utils.GetResourceName(kind).TrimEnd('/') };
            map.AddChild(holder);
            var ids = Utils.GetMapElementsIds(kind, RegionFlag.world, true).ToList();
            for (int i = 0; i < ids.Count; i++)
            {
                string name = Utils.GetPlaceDefinition(kind, ids[i]).GetNameAsFileName("");
                var picture = GD.Load<Texture>(Utils.GetResourcePath(kind) + name + ".png");
                // The kind chooses the sprite class; flags and countries both get a CountrySprite.
                MapElement sprite = kind == QuizElement.famousPlace ? new FamousPlaceSprite() : kind == QuizElement.animal ? new AnimalSprite()
                    : kind == QuizElement.food ? new FoodSprite() : (MapElement)new CountrySprite();
                // Indexed by kind: 1 and 2 set countryId, 3 placeId, 4 animalId, 5 foodId.
                sprite.Set(new[] { "", "countryId", "countryId", "placeId", "animalId", "foodId" }[kind], ids[i]);
                sprite.Name = name;
                sprite.Visible = false;
                // Twelve to a row, 90 apart: element 13 sits at (-405, -135).
                sprite.Position = new Vector2(-495 + i % 12 * 90, -225 + i / 12 * 90);
                // The sprite, Face and FaceInner all share the one picture.
                sprite.Texture = picture;
                holder.AddChild(With(sprite, With(new Sprite { Name = "Face", Texture = picture }, new Sprite { Name = "FaceInner", Texture = picture }),
                    new Sprite { Name = "Back", Texture = GD.Load<Texture>("res://resources/graphics/back.png") }));
            }
        }
        return map;
    }

    /// <summary>Writes down the signals it hears.</summary>
    private class Recorder : Object
    {
        /// <summary>
        /// Labels in the order heard, kept until Take.
        /// </summary>
        private readonly List<string> heard = new List<string>();

        public void Map(Vector2 position) => heard.Add("map");

        /// <summary>
        /// A null element, heard when a tap hits no place, is written as none.
        /// </summary>
        public void Selected(MapElement element) => heard.Add("selected " + (element?.GetPlaceName() ?? "none"));

        public void Second(MapElement element) => heard.Add("second " + element.GetPlaceName());

        /// <summary>
        /// Returns a copy and clears the list, so each check sees only the signals raised since the
        /// last Take.
        /// </summary>
        public List<string> Take()
        {
            var taken = heard.ToList();
            heard.Clear();
            return taken;
        }
    }
}
