/*
 * Keeps the best GameScore per mode id in a static dictionary. The dictionary is loaded from a
 * compressed user file on the first call of any public method and then kept in memory. Saving goes
 * through GameScore.CanBeReplacedBy and, when the new score is accepted, rewrites the whole file
 * from the dictionary. Each record is 20 bytes: a 64-bit mode id, then 32-bit score, errors and
 * maxScore, written and read in that order.
 */
using Godot;
using System.Collections.Generic;

public class GameScoreStorage {
    private static readonly string filePath = "user://storage.gk";
    /// <summary>
    /// Null until the first load; LoadScoresIfNeeded then creates it once and never reloads it.
    /// </summary>
    private static Dictionary<long, GameScore> scores;

    public static bool HasGameScore(long modeId) {
        LoadScoresIfNeeded();
        return scores.ContainsKey (modeId);
    }

    public static GameScore GetGameScore(long modeId) {
        LoadScoresIfNeeded();
        // The indexer throws KeyNotFoundException for a mode without a score, so call HasGameScore
        // first.
        return scores[modeId];
    }

    public static bool SaveGameScore(long modeId, GameScore score) {
        LoadScoresIfNeeded();
        if (!CanSaveScore(modeId, score)) {
            return false;
        }
     
        // Memory is updated before the file is opened. If opening fails, the method returns false,
        // but the new score stays in the dictionary.
        scores[modeId] = score;

        File f = new File();
        if (f.OpenCompressed(filePath, File.ModeFlags.Write, File.CompressionMode.Fastlz) != Error.Ok) {
            return false;
        }

        foreach (KeyValuePair<long, GameScore> pair in scores)
        {
            f.Store64((ulong)pair.Key);
            f.Store32((uint)pair.Value.score);
            f.Store32((uint)pair.Value.errors);
            f.Store32((uint)pair.Value.maxScore);
        }

        f.Close();
        return true;
    }

    /// <summary>
    /// An empty list gives true.
    /// </summary>
    public static bool HasAllScoreFor(List<GameMode> gameModes) {
        LoadScoresIfNeeded();

        foreach (GameMode gameMode in gameModes)
        {
            if (!scores.ContainsKey(gameMode.GetModeId())) {
                return false;
            }
        }
        return true;
    }

    private static bool CanSaveScore(long modeId, GameScore score) {
        if (!HasGameScore(modeId)) {
            return true;
        }
        GameScore savedScore = GetGameScore(modeId);
        return savedScore.CanBeReplacedBy(score);
    }

    private static void LoadScoresIfNeeded() {
        if (scores != null) {
            return;
        }

        // Created before the file checks, so a missing or unopenable file leaves an empty set, and
        // loading is not tried again.
        scores = new Dictionary<long, GameScore>();

        File f = new File();
        if (!f.FileExists(filePath)) {
            return;
        }
        if (f.OpenCompressed(filePath, File.ModeFlags.Read, File.CompressionMode.Fastlz) != Error.Ok) {
            return;
        }
        ulong fileSize = f.GetLen();

        // Each pass reads one 20-byte record; the loop ends when the read position reaches the
        // reported length.
        while (f.GetPosition() < fileSize)
        {
            long modeId = (long)f.Get64();
            int score = (int)f.Get32();
            int errors = (int)f.Get32();
            int maxScore = (int)f.Get32();

            GameScore gameScore = new GameScore(maxScore);
            gameScore.score = score;
            gameScore.errors = errors;
            scores[modeId] = gameScore;
        }
        f.Close();
    }
}
