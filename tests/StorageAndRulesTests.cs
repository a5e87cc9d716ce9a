using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The rules the jobs rest on: storage written to user:// and read back after the in-memory copy is
/// gone, game mode ids and the mode catalogue, star ratings, region queries, the back stack and the
/// gallery cursor.
/// </summary>
public class StorageAndRulesTests : GameTest
{
    /// <summary>
    /// Builds a GameScore with the given maxScore, score and errors.
    /// </summary>
    private static GameScore Score(int max, int score, int errors) => new GameScore(max) { score = score, errors = errors };

    private static GalleryElementId Page(string dir, string name) => new GalleryElementId { subDirName = dir, elementName = name };

    /// <summary>
    /// Nulls the named static field so the next call must load from the file.
    /// </summary>
    private static void Forget(Type storage, string field) => SetStatic(storage, field, null);

    private static void AssertScore(long modeId, int max, int score, int errors)
    {
        GameScore saved = GameScoreStorage.GetGameScore(modeId);
        Assert.Equal((max, score, errors), (saved.maxScore, saved.score, saved.errors));
    }

    [Fact]
    public void BestScoresAreSavedAndOnlyBetterOnesReplaceThem()
    {
        List<GameMode> memoryFlags = GameModeManager.GetGameModes(GameType.memory, QuizElement.flag).ToList();
        // The first and last memory flag modes.
        long europe = memoryFlags[0].GetModeId(), world = memoryFlags.Last().GetModeId();
        Assert.False(GameScoreStorage.HasGameScore(europe));
        // An empty list counts as fully scored.
        Assert.True(GameScoreStorage.HasAllScoreFor(new List<GameMode>()));

        Assert.True(GameScoreStorage.SaveGameScore(europe, Score(10, 6, 3)));
        Assert.True(GameScoreStorage.SaveGameScore(world, Score(12, 12, 0)));
        Forget(typeof(GameScoreStorage), "scores");
        AssertScore(europe, 10, 6, 3);
        AssertScore(world, 12, 12, 0);
        // Only two modes of the list are scored, so the whole list fails while those two alone
        // pass.
        Assert.False(GameScoreStorage.HasAllScoreFor(memoryFlags));
        Assert.True(GameScoreStorage.HasAllScoreFor(new List<GameMode> { memoryFlags[0], memoryFlags.Last() }));

        // Worse: a lower score, or the same score with more errors; neither reaches memory or file.
        Assert.False(GameScoreStorage.SaveGameScore(europe, Score(10, 5, 0)));
        // Equal scores are refused too; false means neither memory nor file changed, as the read
        // after Forget shows.
        Assert.False(GameScoreStorage.SaveGameScore(europe, Score(10, 6, 4)));
        Assert.False(GameScoreStorage.SaveGameScore(europe, Score(10, 6, 3)));
        Forget(typeof(GameScoreStorage), "scores");
        AssertScore(europe, 10, 6, 3);

        // Better: fewer errors at the same score, then a higher score, then another maxScore.
        Assert.True(GameScoreStorage.SaveGameScore(europe, Score(10, 6, 1)));
        // 6 with 1 error replaces 6 with 3, and then 9 with 5 errors replaces it because a higher
        // score wins over fewer errors.
        AssertScore(europe, 10, 6, 1);
        Assert.True(GameScoreStorage.SaveGameScore(europe, Score(10, 9, 5)));
        Forget(typeof(GameScoreStorage), "scores");
        AssertScore(europe, 10, 9, 5);
        // A different maxScore replaces the saved score even when lower, 1 of 8 over 9 of 10, and
        // leaves the world score untouched.
        Assert.True(GameScoreStorage.SaveGameScore(europe, Score(8, 1, 7)));
        Forget(typeof(GameScoreStorage), "scores");
        AssertScore(europe, 8, 1, 7);
        AssertScore(world, 12, 12, 0);

        // An unreadable file gives no scores rather than a failure, and the next save rewrites it.
        File.WriteAllText(Path.Combine(userDir, "storage.gk"), "not a score file");
        // After the unreadable file is loaded, the world score saved earlier reads as absent, and
        // the next save writes a readable file again.
        Forget(typeof(GameScoreStorage), "scores");
        Assert.False(GameScoreStorage.HasGameScore(world));
        Assert.True(GameScoreStorage.SaveGameScore(world, Score(12, 3, 3)));
        Forget(typeof(GameScoreStorage), "scores");
        AssertScore(world, 12, 3, 3);
    }

    [Fact]
    public void GalleryProgressIsSavedPerPageAndReadBack()
    {
        // The same element name under two subdirectories must be stored apart.
        GalleryElementId animals = Page("animals", "cat"), world = Page("world", "cat");
        Assert.False(PuzzleGameStorage.HasPuzzlesForPage(animals));
        Assert.False(ColoringGameStorage.HasColorsForElement(animals));
        Assert.Null(DifferencesGameStorage.GetSavedDifferences(animals));

        // Colors are RGBA32, so red with full alpha is a negative int.
        int red = unchecked((int)0xff0000ffu);
        Assert.True(PuzzleGameStorage.SavePuzzles(animals, new Dictionary<int, bool> { [0] = true, [3] = false }));
        Assert.True(PuzzleGameStorage.SavePuzzles(world, new Dictionary<int, bool> { [1] = true }));
        // An empty map saves successfully, but the page later reads as having no puzzles.
        Assert.True(PuzzleGameStorage.SavePuzzles(Page("world", "empty"), new Dictionary<int, bool>()));
        Assert.True(ColoringGameStorage.SaveColors(animals, new Dictionary<int, int> { [2] = red, [5] = 0x00ff00ff }));
        Assert.True(ColoringGameStorage.SaveColors(world, new Dictionary<int, int> { [1] = 7 }));
        // The second save for a page replaces the first, so 9 is read back.
        Assert.True(ColoringGameStorage.SaveColors(world, new Dictionary<int, int> { [1] = 9 }));
        Assert.True(DifferencesGameStorage.SaveDifferences(animals, new Dictionary<int, bool> { [0] = true, [1] = false, [4] = true }));
        Assert.True(DifferencesGameStorage.SaveDifferences(world, new Dictionary<int, bool>()));

        Forget(typeof(PuzzleGameStorage), "savedPuzzles");
        Forget(typeof(ColoringGameStorage), "savedColors");
        Forget(typeof(DifferencesGameStorage), "savedDifferences");

        // A new Page with the same fields finds the data, so lookups go by field values.
        Assert.Equal(new Dictionary<int, bool> { [0] = true, [3] = false }, PuzzleGameStorage.GetSavedPuzzles(Page("animals", "cat")));
        Assert.Equal(new Dictionary<int, bool> { [1] = true }, PuzzleGameStorage.GetSavedPuzzles(world));
        Assert.False(PuzzleGameStorage.HasPuzzlesForPage(Page("world", "empty")));
        // animal plus scat joins to the same letters as animals plus cat, so this page must not
        // find the cat's puzzles.
        Assert.False(PuzzleGameStorage.HasPuzzlesForPage(Page("animal", "scat")));
        Assert.Equal(new Dictionary<int, int> { [2] = red, [5] = 0x00ff00ff }, ColoringGameStorage.GetSavedColors(animals));
        Assert.Equal(new Dictionary<int, int> { [1] = 9 }, ColoringGameStorage.GetSavedColors(world));
        Assert.Equal(new Dictionary<int, bool> { [0] = true, [1] = false, [4] = true }, DifferencesGameStorage.GetSavedDifferences(animals));
        // A page reset to no marks reads back as never played.
        Assert.Null(DifferencesGameStorage.GetSavedDifferences(world));
    }

    [Fact]
    public void SettingsAreWrittenOnlyOnFlushAndReadByLaterInstances()
    {
        var early = new UserSettings();
        // With no file yet, the defaults are -1 and sound on.
        Assert.Equal((-1, true), (early.GetLanguageId(), early.IsSoundEnabled()));

        var menu = new UserSettings();
        menu.SetLanguageId(3);
        menu.SetSoundEnabled(false);
        menu.FlushToFile();
        Assert.Equal((3, false), (new UserSettings().GetLanguageId(), new UserSettings().IsSoundEnabled()));
        // Reading found no file before, so it tries again and sees the flushed values.
        Assert.Equal((3, false), (early.GetLanguageId(), early.IsSoundEnabled()));

        // Setters without FlushToFile leave what later instances read unchanged.
        var unflushed = new UserSettings();
        unflushed.SetSoundEnabled(true);
        unflushed.SetLanguageId(0);
        Assert.Equal((3, false), (new UserSettings().GetLanguageId(), new UserSettings().IsSoundEnabled()));
    }

    [Fact]
    public void GameModeIdsPackEveryFieldAndDecodeBack()
    {
        // Fields sit at bits 58, 52, 28 and 0: type 1, element 2, regions 3, flags 1; the
        // three-argument form gives the same id, so its flags are 1.
        Assert.Equal((1L << 58) | (2L << 52) | (3L << 28) | 1L, new GameMode(1, 2, 3, 1).GetModeId());
        Assert.Equal((1L << 58) | (2L << 52) | (3L << 28) | 1L, new GameMode(1, 2, 3).GetModeId());

        // The second row holds the largest value of each field, 63, 63, 0xffffff and 0xfffffff, so
        // all four must survive a round trip without spilling into each other.
        foreach (var (type, element, regions, flags) in new[] { (6u, 4u, RegionFlag.world, QuizFlag.useInGame), (63u, 63u, 0xffffffu, 0xfffffffu) })
        {
            var decoded = new GameMode(new GameMode(type, element, regions, flags).GetModeId());
            Assert.Equal((type, element, regions, flags), (decoded.GetGameType(), decoded.GetQuizElement(), decoded.GetRegionFlag(), decoded.GetQuizFlag()));
        }
        // The game type alone must change the id.
        Assert.NotEqual(new GameMode(GameType.memory, QuizElement.flag, RegionFlag.europe).GetModeId(),
            new GameMode(GameType.itemMatching, QuizElement.flag, RegionFlag.europe).GetModeId());
    }

    [Fact]
    public void CatalogueListsModesInOrderAndNextModeStaysInItsGameType()
    {
        Assert.Equal(new uint[] { QuizElement.flag, QuizElement.animal, QuizElement.famousPlace, QuizElement.food }, GameModeManager.GetQuizElements(GameType.memory).ToArray());
        Assert.Equal(new uint[] { QuizElement.flag, QuizElement.country, QuizElement.famousPlace }, GameModeManager.GetQuizElements(GameType.itemMatching).ToArray());
        // puzzle has no quiz elements, and memory has no country modes.
        Assert.Empty(GameModeManager.GetQuizElements(GameType.puzzle));
        Assert.Empty(GameModeManager.GetGameModes(GameType.memory, QuizElement.country));

        List<GameMode> foods = GameModeManager.GetGameModes(GameType.findOnMap, QuizElement.food).ToList();
        // Food levels in findOnMap come in this region order, each with the right type and
        // element.
        Assert.Equal(new[] { RegionFlag.europe, RegionFlag.americaNorth, RegionFlag.asia, RegionFlag.world }, foods.Select(m => m.GetRegionFlag()));
        Assert.All(foods, m => Assert.Equal((GameType.findOnMap, QuizElement.food), (m.GetGameType(), m.GetQuizElement())));

        // Next: the following region, then the next quiz element of the same game, then nothing.
        Assert.Equal(foods[1].GetModeId(), GameModeManager.GetNextGameMode(new GameMode(foods[0].GetModeId())).GetModeId());
        // After the world flag level comes animal europe, the first level of the next element.
        GameMode afterFlags = GameModeManager.GetNextGameMode(new GameMode(GameType.findOnMap, QuizElement.flag, RegionFlag.world));
        Assert.Equal((QuizElement.animal, RegionFlag.europe), (afterFlags.GetQuizElement(), afterFlags.GetRegionFlag()));
        // The last food level, the last itemMatching famousPlace level and a memory food oceania
        // mode all have no next mode.
        Assert.Null(GameModeManager.GetNextGameMode(foods.Last()));
        Assert.Null(GameModeManager.GetNextGameMode(new GameMode(GameType.itemMatching, QuizElement.famousPlace, RegionFlag.world)));
        Assert.Null(GameModeManager.GetNextGameMode(new GameMode(GameType.memory, QuizElement.food, RegionFlag.oceania)));

        // Every listed level has places to play with in its region.
        foreach (uint type in new[] { GameType.findOnMap, GameType.memory, GameType.shapeMatching, GameType.itemMatching })
        {
            foreach (uint element in GameModeManager.GetQuizElements(type).ToArray())
            {
                foreach (GameMode mode in GameModeManager.GetGameModes(type, element).ToList())
                {
                    // Each level needs more than one place in its region; the message names the
                    // failing combination.
                    Assert.True(Utils.GetMapElementsIds(element, mode.GetRegionFlag(), false).Count > 1, $"type {type} element {element} region {mode.GetRegionFlag()}");
                }
            }
        }
    }

    [Fact]
    public void EachGameTypeRatesScoresWithItsOwnStarThresholds()
    {
        // Scores each type at full marks with the given errors.
        int Stars(uint type, int max, int errors) => GameTypeWrapper.GetWrapper(type).CalculateStarsCountForScore(Score(max, max, errors));

        // findOnMap out of 10: 0 errors gives 3 stars, 4 gives 2, and 5 or 9 give 1.
        Assert.Equal(new[] { 3, 2, 1, 1 }, new[] { 0, 4, 5, 9 }.Select(e => Stars(GameType.findOnMap, 10, e)));
        // memory out of 10: up to 10 errors keeps 3 stars, 11 to 14 give 2, and 15 gives 1.
        Assert.Equal(new[] { 3, 3, 2, 2, 1 }, new[] { 0, 10, 11, 14, 15 }.Select(e => Stars(GameType.memory, 10, e)));
        Assert.Equal(new[] { 3, 2, 1 }, new[] { 0, 1, 2 }.Select(e => Stars(GameType.shapeMatching, 8, e)));
        Assert.Equal(new[] { 3, 2, 1 }, new[] { 0, 1, 2 }.Select(e => Stars(GameType.itemMatching, 8, e)));
        // puzzle and type 0 have no wrapper.
        Assert.Null(GameTypeWrapper.GetWrapper(GameType.puzzle));
        Assert.Null(GameTypeWrapper.GetWrapper(0));
    }

    private static HashSet<string> Names(HashSet<int> ids, Func<int, PlaceDefinition> definition) =>
        ids.Select(id => definition(id).GetName()).ToHashSet();

    [Fact]
    public void RegionQueriesKeepUsablePlacesAndOneOfEachSimilarPair()
    {
        Func<int, PlaceDefinition> animal = DefinitionManager.GetAnimalDefinition;
        // The world list with similar places kept must hold exactly two animals named Elephant,
        // one in Africa and one in Asia.
        HashSet<int> elephants = DefinitionManager.GetAnimalDefinitionIds(RegionFlag.world, true).Where(id => animal(id).GetName() == "Elephant").ToHashSet();
        Assert.Equal(2, elephants.Count);
        int africanElephant = elephants.Single(id => animal(id).IsInRegion(RegionFlag.africa));
        int asianElephant = elephants.Single(id => animal(id).IsInRegion(RegionFlag.asia));

        Assert.Contains(asianElephant, DefinitionManager.GetAnimalDefinitionIds(RegionFlag.asia, false));
        // Asked for both regions with false, only the African elephant stays, so one of each
        // similar pair is dropped.
        HashSet<int> both = DefinitionManager.GetAnimalDefinitionIds(RegionFlag.africa | RegionFlag.asia, false).ToHashSet();
        Assert.Contains(africanElephant, both);
        Assert.DoesNotContain(asianElephant, both);
        // With true, the query returns both elephants.
        Assert.Superset(elephants, DefinitionManager.GetAnimalDefinitionIds(RegionFlag.africa | RegionFlag.asia, true));
        int all = DefinitionManager.GetAnimalDefinitionIds(RegionFlag.world, true).Count;
        // Dropping pairs over the whole world removes exactly one id.
        Assert.Equal(all - 1, DefinitionManager.GetAnimalDefinitionIds(RegionFlag.world, false).Count);
        Assert.Contains("Penguin", Names(DefinitionManager.GetAnimalDefinitionIds(RegionFlag.antarctica, false), animal));
        // Taking antarctica out of the world mask removes the penguin.
        Assert.DoesNotContain("Penguin", Names(DefinitionManager.GetAnimalDefinitionIds(RegionFlag.world & ~RegionFlag.antarctica, false), animal));
        // Region 0 gives no animals.
        Assert.Empty(DefinitionManager.GetAnimalDefinitionIds(0, true));

        // Places kept out of the game are never listed; a famous place may count for another region.
        Assert.Equal(new HashSet<string> { "Russia", "Kazakhstan", "Mongolia", "Turkey", "Saudi Arabia", "Iran", "India", "China", "Japan", "Indonesia" },
            Names(DefinitionManager.GetCountryDefinitionIds(RegionFlag.asia, true), DefinitionManager.GetCountryDefinition));
        // Kremlin counts for Europe and not for Asia, while Stonehenge is not listed in Europe.
        HashSet<string> europe = Names(DefinitionManager.GetFamousPlaceDefinitionIds(RegionFlag.europe, false), DefinitionManager.GetFamousPlaceDefinition);
        Assert.Contains("Kremlin", europe);
        Assert.DoesNotContain("Stonehenge", europe);
        HashSet<string> asia = Names(DefinitionManager.GetFamousPlaceDefinitionIds(RegionFlag.asia, false), DefinitionManager.GetFamousPlaceDefinition);
        Assert.Contains("Angkor Wat", asia);
        Assert.DoesNotContain("Kremlin", asia);
        Assert.Contains("Victoria Falls", Names(DefinitionManager.GetFamousPlaceDefinitionIds(RegionFlag.africa, false), DefinitionManager.GetFamousPlaceDefinition));
        // No foods are listed for Oceania.
        Assert.Empty(DefinitionManager.GetFoodDefinitionIds(RegionFlag.oceania, true));
    }

    [Fact]
    public void BackGoesToThePreviousSceneWhateverTheRoute()
    {
        var menu = Open<MainMenu>("MainMenu.tscn");
        for (int i = 0; i < 2; i++)
        {
            // Going to the lighthouse menu and back twice must land on MainMenu each time.
            menu.GetNode<LighthouseButton>("GuiLayer/Island/LighthouseButton").EmitSignal("pressed");
            Run(0.1f);
            Assert.Equal("res://classes/scenes/LighthouseMenu.tscn", CurrentScene);
            tree.CurrentScene.GetNode<Godot.TextureButton>("GuiLayer/ExitButton").EmitSignal("pressed");
            Run(0.1f);
            Assert.Equal("res://classes/scenes/MainMenu.tscn", CurrentScene);
            menu = (MainMenu)tree.CurrentScene;
        }

        // The stack: repeated pushes count once, a pop names the scene it leaves or the top (""),
        // and the last scene has nothing to go back to.
        SceneManager scenes = SceneManager.GetSceneManager();
        // The second push of b adds nothing; the MainMenu returned below was left on the stack by
        // the loop above.
        scenes.PushScene("a");
        scenes.PushScene("b");
        scenes.PushScene("b");
        Assert.Equal("", scenes.PopScene("a"));
        Assert.Equal("a", scenes.PopScene("b"));
        Assert.Equal("res://classes/scenes/MainMenu.tscn", scenes.PopScene(""));
        Assert.Equal("", scenes.PopScene(""));
        scenes.PushScene("a");
        Assert.Equal("res://classes/scenes/MainMenu.tscn", scenes.PopScene("a"));
    }

    [Fact]
    public void GalleryCursorWrapsAcrossSubdirectories()
    {
        // Three subdirectories with 2, 1 and 3 elements, six in all.
        var gallery = new GalleryDir("puzzleGame");
        gallery.AddSubDir("animals", new List<string> { "cat", "dog" });
        gallery.AddSubDir("world", new List<string> { "map" });
        gallery.AddSubDir("foods", new List<string> { "pizza", "sushi", "tacos" });

        var forward = new List<string>();
        // Seven steps over six elements return to animals/cat, so forward crosses subdirectories
        // and wraps.
        for (int i = 0; i < 7; i++)
        {
            forward.Add(gallery.GetCurrentSubDir() + "/" + gallery.GetCurrentElement());
            gallery.GotoNextElement();
        }
        Assert.Equal(new[] { "animals/cat", "animals/dog", "world/map", "foods/pizza", "foods/sushi", "foods/tacos", "animals/cat" }, forward);

        // Arguments are a subdirectory index and then an element index; prev from (0, 0) wraps to
        // foods/tacos, whose path is built from the gallery, subdirectory and element names.
        gallery.SetCurrentElement(0, 0);
        gallery.GotoPrevElement();
        Assert.Equal("res://classes/scenes/puzzleGame/foods/tacos.tscn", gallery.GetCurrentElementResourcePath());
        gallery.SetCurrentElement(2, 0);
        // Prev from foods/pizza crosses back to world/map, and the next prev reaches dog, the last
        // element of animals.
        gallery.GotoPrevElement();
        Assert.Equal(Page("world", "map"), gallery.GetCurrentElementId());
        gallery.GotoPrevElement();
        Assert.Equal(Page("animals", "dog"), gallery.GetCurrentElementId());
    }
}
