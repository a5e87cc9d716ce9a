/*
 * Runs a four-choice quiz: each round one map element pulses and the map centres on it, and four
 * buttons show faces, one of them correct at a random spot. gameState moves from waitForAnswer to
 * answered after a button click. In answered, a click on a button or on the map draws the next
 * question. After maxScore answers the state becomes finished and clicks do nothing. The quiz
 * element and region flag are fixed values.
 */
using Godot;

public class FourAnswersScene : BaseScene {
    private int currentRound = 1;
    /// <summary>
    /// A game has at most 5 rounds.
    /// </summary>
    private static readonly int maxScoreLimit = 5;
    
    private MapLayer mapInstance;
    private MapElementLottery lottery = new MapElementLottery();
    private int maxScore;
    private MapElement elementToFind;
    /// <summary>
    /// A snapshot of the active element nodes, used as the pool of wrong choices.
    /// </summary>
    private Godot.Collections.Array mapElements;
    private Control buttonsContainer;
    /// <summary>
    /// The quiz element handed to setup for every game.
    /// </summary>
    private uint gameQuizElement = 1;
    private GameState gameState;
    
    public override void _Ready() {
        base._Ready();
        
        mapInstance = GetNode<MapLayer>("MapNode");
        mapInstance.Connect("MapSelectedSignal", this, "OnMapSelectedSignal");
        GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");

        buttonsContainer = GetNode<Control>("GuiLayer/ButtonsContainer");
        ConnectQuestionButtons();
        
        RunNextGame();
    }

    private void RunNextGame() {
        currentRound = 1;
        SetupMapWithElements(gameQuizElement);
        GotoNextQuestion();
    }

    /// <summary>
    /// Map selection is off because answers come from the buttons, and map taps only advance to the
    /// next question.
    /// </summary>
    private void SetupMapWithElements(uint quizElement) {
        var ids = Utils.GetMapElementsIds(quizElement, 127, false);
        
        // For example, 12 ids give 5 rounds, and 3 ids give 3 rounds.
        maxScore = Mathf.Min(maxScoreLimit, ids.Count);
        
        int count = ids.Count - maxScore;
        RandomHelper.RemoveIdsFromSet(ids, count);
        
        var mapElementsToSetup = mapInstance.SetupMapElements(quizElement, ids, true);
        lottery.SetupLottery(mapElementsToSetup);
        
        // A shallow copy holds the same element nodes in a separate array that
        // SetupQuestionButtons shuffles.
        mapElements = mapInstance.GetActiveElementsNode().GetChildren().Duplicate(false);
        
        mapInstance.EnableSelection(false);
    }

    /// <summary>
    /// pos is 0 to 3, and the button at that index gets the correct element. Other buttons take
    /// shuffled elements in order, skipping elementToFind once. For example, with pos 2, buttons 0,
    /// 1 and 3 get mapElements[0], [1] and [2], unless one of those is the target, which is then
    /// skipped for the next one.
    /// </summary>
    private void SetupQuestionButtons() {
        mapElements.Shuffle();
        
        int index = 0, elem = 0;
        var pos = GD.Randi() % 4;
        
        foreach (var node in buttonsContainer.GetChildren()) {
            var button = node as QuestionButton;
            if (button == null) {
                continue;
            }

            if (index == pos) {
                button.SetupQuestionButton(elementToFind, true);
            } else {
                var element = (MapElement)mapElements[elem++];
                if (element == elementToFind)
                    element = (MapElement)mapElements[elem++];
                button.SetupQuestionButton(element, false);
            }

            index++;
        }
    }

    /// <summary>
    /// The round advances on right and wrong answers alike, and the answer is revealed either way.
    /// With maxScore 5, the fifth answer makes currentRound 6 and ends the game.
    /// </summary>
    private void AfterAnswer(QuestionButton button) {
        gameState = GameState.answered;
        elementToFind.StopPulseAnimation();
        elementToFind.UncoverWithAnimation();
        button.MarkButtonWithColor();
        lottery.EraseDrawedElement();
        currentRound++;
        
        if (currentRound > maxScore) {
            GameFinished();
            return;
        }
        
        // The last answer plays only game_ended.mp3, not the correct or wrong sound.
        PlayAudio(button.IsCorrectButton() ? "correct.mp3" : "wrong.mp3");
    }
    
    private void GotoNextQuestion() {
        elementToFind = lottery.DrawElement();
        SetupQuestionButtons();
        elementToFind.RunPulseAnimation();
        mapInstance.CenterOnElement(elementToFind);
        // The state is set last, so clicks count as answers only once the buttons and pulse are
        // ready.
        gameState = GameState.waitForAnswer;
    }
    
    private void GameFinished() {
        gameState = GameState.finished;
        PlayAudio("game_ended.mp3");
    }
    
    private void QuestionButtonClicked(QuestionButton button) {
        if (gameState == GameState.answered) {
            GotoNextQuestion();
            return;
        }
        
        if (gameState == GameState.waitForAnswer) {
            AfterAnswer(button);
        }
    }

    public void OnMapSelectedSignal(Vector2 clickPosition) {
        if (gameState == GameState.answered) {
            GotoNextQuestion();
        }
    }

    /// <summary>
    /// nameof keeps the signal and handler names in step with their declarations.
    /// </summary>
    private void ConnectQuestionButtons() {
        foreach(var node in buttonsContainer.GetChildren()) {
            var button = node as QuestionButton;
            button?.Connect(nameof(QuestionButton.QuestionButtonClickedSignal), this, nameof(QuestionButtonClicked));
        }
    }
}
