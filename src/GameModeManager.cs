/*
 * Holds a fixed table of game modes (game type, quiz element, region, flag) and answers lookups on
 * it: which quiz elements a game type offers, which modes match a game type and quiz element, and
 * which mode follows a given one. All state is static. The two result collections and the
 * duplicate-check set are reused by every call, so a caller that keeps a returned collection sees
 * it cleared and refilled by the next lookup of the same kind. Results follow table order, which
 * also defines the sequence GetNextGameMode walks.
 */
using Godot;
using Godot.Collections;
using System.Collections.Generic;

public class GameModeManager {
    /// <summary>
    /// GetQuizElements returns this instance itself, not a copy; each call clears and refills it.
    /// </summary>
    private static Array<uint> resultArray = new Godot.Collections.Array<uint>();
    /// <summary>
    /// GetGameModes returns this instance itself and reuses it the same way as resultArray.
    /// </summary>
    private static List<GameMode> selectedModes = new List<GameMode>();
    /// <summary>
    /// Shared by both lookups: it holds quiz element ids in GetQuizElements and mode ids in
    /// GetGameModes. Each lookup clears it first, so neither sees entries left by the other.
    /// </summary>
    private static HashSet<long> presenceSet = new HashSet<long>();

    /// <summary>
    /// Order matters. Entries of one game type stay contiguous and grouped by quiz element, so
    /// GetNextGameMode moves through a game type's modes in this sequence and stops at the end of
    /// its block. Quiz element order here also sets the order GetQuizElements returns. Not every
    /// element and region pair exists: for example, memory has no oceania flags, and food appears
    /// for only a few regions. Game types 4, 5, 7 and 8 have no entries.
    /// </summary>
    private static GameMode[] gameModes = new GameMode[]{
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.flag, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.animal, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.famousPlace, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.findOnMap, QuizElement.food, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.food, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.food, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.findOnMap, QuizElement.food, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.memory, QuizElement.flag, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.flag, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.flag, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.flag, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.flag, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.flag, RegionFlag.world, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.animal, RegionFlag.world, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.famousPlace, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.famousPlace, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.famousPlace, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.famousPlace, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.famousPlace, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.famousPlace, RegionFlag.world, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.food, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.food, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.memory, QuizElement.food, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.country, RegionFlag.world, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.animal, RegionFlag.world, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.famousPlace, RegionFlag.world, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.food, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.food, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.food, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.shapeMatching, QuizElement.food, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.oceania, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.flag, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.itemMatching, QuizElement.country, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.country, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.country, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.country, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.country, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.country, RegionFlag.world, QuizFlag.useInGame),

        new GameMode (GameType.itemMatching, QuizElement.famousPlace, RegionFlag.europe, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.famousPlace, RegionFlag.americaNorth, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.famousPlace, RegionFlag.americaSouth, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.famousPlace, RegionFlag.africa, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.famousPlace, RegionFlag.asia, QuizFlag.useInGame),
        new GameMode (GameType.itemMatching, QuizElement.famousPlace, RegionFlag.world, QuizFlag.useInGame)
    };

    /// <summary>
    /// Collects the distinct quiz elements used by modes of the given game type, in order of first
    /// appearance. For example, memory (1) gives [2, 4, 3, 5] (flag, animal, famousPlace, food),
    /// itemMatching (2) gives [2, 1, 3], and a type without entries gives an empty array.
    /// </summary>
    public static Array<uint> GetQuizElements(uint gameType) {
        // Both collections are cleared first, so nothing from an earlier call ends up in this
        // result.
        resultArray.Clear();
        presenceSet.Clear();
        foreach (GameMode gameMode in gameModes) {
            if (gameMode.GetGameType() == gameType) {
                uint quizElement = gameMode.GetQuizElement();
                // HashSet.Add returns false for a value already seen, so a quiz element listed for
                // several regions is appended only once.
                if (presenceSet.Add(quizElement)) {
                    resultArray.Add(quizElement);
                }
            }
        }
        return resultArray;
    }

    /// <summary>
    /// Returns the modes matching both game type and quiz element, in table order. For example,
    /// memory with food yields the europe, americaNorth and world entries.
    /// </summary>
    public static List<GameMode> GetGameModes(uint gameType, uint qe) {
        selectedModes.Clear();
        presenceSet.Clear();
        foreach (GameMode gameMode in gameModes) {
            if (gameMode.GetGameType() == gameType && gameMode.GetQuizElement() == qe) {
                long modeId = gameMode.GetModeId();
                // Deduplicates by mode id: if two entries report the same id, only the first one
                // in the table is kept.
                if (presenceSet.Add(modeId)) {
                    selectedModes.Add(gameMode);
                }
            }
        }
        return selectedModes;
    }

    /// <summary>
    /// Returns the entry right after the one whose mode id equals the current one, but only if it
    /// has the same game type. That entry may have a different quiz element: findOnMap flag world
    /// is followed by findOnMap animal europe. Returns null at the end of a game type's block, at
    /// the end of the table, or when the current mode is not found.
    /// </summary>
    public static GameMode GetNextGameMode(GameMode currentGameMode) {
        bool currentModeHasBeenFound = false;

        foreach (GameMode gameMode in gameModes) {
            // Only the single entry after the match is examined; the loop never looks further
            // ahead.
            if (currentModeHasBeenFound) {
                if (currentGameMode.GetGameType() == gameMode.GetGameType()) {
                    return gameMode;
                } 
                return null;
            } 
            // Matching is by mode id, not by reference, so a different GameMode instance with the
            // same id is found as well.
            if (gameMode.GetModeId() == currentGameMode.GetModeId()) {
                currentModeHasBeenFound = true;
            }
        }
        return null;
    }
}
