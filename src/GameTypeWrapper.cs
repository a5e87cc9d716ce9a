/*
 * Maps game type ids to shared wrapper objects. Each wrapper gives its game's scene path and turns
 * a GameScore into 1 to 3 stars. The find-on-map rule gives 3 stars without errors and compares
 * errors against half of maxScore otherwise.
 */
using Godot;

public class FindGameWrapper: GameTypeWrapper {
    public override string GetGameSceneName() {
        return "findGame/FindGameScene.tscn";
    }

    public override int CalculateStarsCountForScore(GameScore score) {
        if (score.errors == 0) {
            return 3;
        }
        // The float cast avoids integer division. With maxScore 10, 5 errors gives 0.5 and 1 star,
        // while 4 errors gives 0.4 and 2 stars.
        if (score.errors/(float)score.maxScore >= 0.5f) {
            return 1;
        } 
        return 2;
    }
}

public abstract class GameTypeWrapper {

    private static FindGameWrapper findGameWrapper = new FindGameWrapper();
    private static MemoryGameWrapper memoryGameWrapper = new MemoryGameWrapper();
    private static ShapeMatchingGameWrapper shapeMatchingGameWrapper = new ShapeMatchingGameWrapper();
    private static ItemMachingGameWrapper itemMachingGameWrapper = new ItemMachingGameWrapper();

    public abstract string GetGameSceneName();

    public abstract int CalculateStarsCountForScore(GameScore score);

    /// <summary>
    /// Returns one shared instance per type, and null for types without a wrapper, such as puzzle
    /// or travel.
    /// </summary>
    public static GameTypeWrapper GetWrapper(uint gameType) {
        if (gameType == GameType.findOnMap) {
            return findGameWrapper;
        } else if (gameType == GameType.memory) {
            return memoryGameWrapper;
        } else if (gameType == GameType.shapeMatching) {
            return shapeMatchingGameWrapper;
        } else if (gameType == GameType.itemMatching) {
            return itemMachingGameWrapper;
        }
        return null;
    }
}
