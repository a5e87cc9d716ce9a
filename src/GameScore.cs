/*
 * Holds one result with a fixed maxScore. A new result replaces it when maxScore differs, when its
 * score is higher, or when the score ties with fewer errors; null never replaces it.
 */
using Godot;

public class GameScore {
    public int score;
    public int errors;
    public readonly int maxScore;

    public GameScore(int maxGameScore) {
        maxScore = maxGameScore;
    }

    public bool CanBeReplacedBy(GameScore other) {
        if (other == null) {
            return false;
        }
        if (maxScore != other.maxScore) {
            return true;
        } else if (score != other.score) {
            return score < other.score;
        } 
        return errors > other.errors;
    }
}
