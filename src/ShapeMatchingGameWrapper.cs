/*
 * Shape matching scene path with the same star rule as item matching. For example, 3 errors out of
 * 10 is 0.3, above a quarter, so it earns 1 star.
 */
using Godot;

public class ShapeMatchingGameWrapper: GameTypeWrapper {
    public override string GetGameSceneName() {
        return "shapeMatching/ShapeMatchingGameScene.tscn";
    }

    public override int CalculateStarsCountForScore(GameScore score) {
        if (score.errors == 0) {
            return 3;
        }
        if (score.errors/(float)score.maxScore >= 0.25f) {
            return 1;
        } 
        return 2;
    }
}
