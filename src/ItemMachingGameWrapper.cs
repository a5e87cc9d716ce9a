/*
 * Item matching scene path and star rule: 3 stars without errors, 1 once errors reach a quarter of
 * maxScore, otherwise 2. For example, 2 errors out of 10 earns 2 stars.
 */
using Godot;

public class ItemMachingGameWrapper: GameTypeWrapper {
    public override string GetGameSceneName() {
        return "itemMatching/ItemMatchingGameScene.tscn";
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
