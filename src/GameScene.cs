/*
 * Base class for game scenes. It holds the current GameScore and saves it under the mode stored in
 * GameChooseScene.SharedInfo, passing the save result back as wasBestScore so the choose screen
 * can animate stars. The summary panel shows stars computed by the game type's wrapper, either at
 * once or after a tween delay.
 */
using Godot;

public class GameScene : BaseScene
{
    private SummaryPanel summaryPanel;
    protected GameScore gameScore;

    public override void _Ready()
    {
        base._Ready();
        summaryPanel = GetNode<SummaryPanel>("GuiLayer/SummaryPanel");
    }

    protected bool SaveGameScore(long gameModeId)
    {
        return GameScoreStorage.SaveGameScore(gameModeId, gameScore);
    }

    protected void SaveGameScoreToSharedInfo()
    {
        GameChooseScene.SharedInfo.wasBestScore = SaveGameScore(GameChooseScene.SharedInfo.gameMode.GetModeId());
    }

    protected void ShowSummaryPanelWithDelay(float delay)
    {
        SceneTreeTween sceneTreeTween = CreateTween();
        _ = sceneTreeTween.TweenInterval(delay);
        // The callback is invoked by name once the interval ends.
        _ = sceneTreeTween.TweenCallback(this, "ShowSummaryPanel");
    }

    protected void ShowSummaryPanel()
    {
        summaryPanel.Visible = true;
        GameTypeWrapper gameTypeWrapper = GameTypeWrapper.GetWrapper(GameChooseScene.SharedInfo.gameType);
        int starsCount = gameTypeWrapper.CalculateStarsCountForScore(gameScore);
        summaryPanel.ShowStarsWithAnimation(starsCount);
    }
}
