/*
 * Memory scene path and star rule based on errors per maxScore: under 1.1 gives 3 stars, under 1.5
 * gives 2, otherwise 1. For example, 12 errors on maxScore 10 earns 2 stars.
 */
using Godot;

public class MemoryGameWrapper: GameTypeWrapper {
    public override string GetGameSceneName() {
        return "memoryGame/MemoryGameScene.tscn";
    }

    public override int CalculateStarsCountForScore(GameScore score) {
        float errorQuotient = score.errors/(float)score.maxScore;
        if (errorQuotient < 1.1f) {
            return 3;
        } else if (errorQuotient < 1.5f) {
            return 2;
        } 
        return 1;
    }
}
