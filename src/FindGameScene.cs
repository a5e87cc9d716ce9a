/*
 * Runs a find-the-place quiz on a map: a set of covered map elements is picked, a lottery draws
 * the one to find, and each tap on a covered element is scored as right or wrong until maxScore
 * places are found. A correct tap uncovers the element, removes it from the lottery and draws the
 * next place. Spoken prompts are a chain on the player's finished signal. PlayFindQuestion plays
 * the find prompt and hooks PlayCountryName, which plays the place's sound and hooks
 * SoundFinished, which stops the magnifier animation. Each step unhooks itself, so the same
 * finished signal drives each stage in turn.
 */
using Godot;
using System;

public class FindGameScene : GameScene {
    private int currentRound = 1;
    
    private MapLayer mapInstance;
    private MapElement elementToFind;
    private MapElementLottery lottery = new MapElementLottery();
    private Panel findPanel;
    private TextureButton questionButton;
    private TextureRect questionShape;
    private TextureRect questionItem;
    private AudioStreamPlayer audioPlayer;
    private Label questionLabel;
    private TextureButton magnifierTexture;
    private AnimatedSprite animatedSprite;

    /// <summary>
    /// All node lookups and signal hookups must happen before RunGame, because StartGame and
    /// UpdateQuestion use the question controls, the animation and the audio player at once.
    /// </summary>
    public override void _Ready() {
        base._Ready();

        mapInstance = GetNode<MapLayer>("MapNode");
        mapInstance.Connect("MapSelectedSignal", this, "OnMapSelectedSignal");
        mapInstance.Connect("MapElementSelectedSignal", this, "OnMapElementSelectedSignal");
        mapInstance.Connect("MapElementSecondSelectedSignal", this, "OnMapElementSecondSelectedSignal");
        
        GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");

        findPanel = GetNode<Panel>("GuiLayer/FindPanel");
        
        questionButton = findPanel.GetNode<TextureButton>("QuestionButton");
        questionButton.Connect("pressed", this, "OnQuestionButtonClick");
        questionShape = questionButton.GetNode<TextureRect>("ShapeTexture");
        questionItem = questionButton.GetNode<TextureRect>("ItemTexture");

        magnifierTexture = findPanel.GetNode<TextureButton>("MagnifierTexture");
        // The magnifier and the question button both replay the spoken prompt through the same
        // handler.
        magnifierTexture.Connect("pressed", this, "OnQuestionButtonClick");
        questionLabel = magnifierTexture.GetNode<Label>("ChatBubble/QuestionLabel");
        
        animatedSprite = magnifierTexture.GetNode<AnimatedSprite>("AnimatedSprite");
        // When the part1 animation ends, Animation1Finished switches to part2, so the magnifier
        // plays part1 then part2 while the prompt speaks.
        animatedSprite.Connect("animation_finished", this, "Animation1Finished");
        
        var userSettings = new UserSettings();
        audioPlayer = GetNode<AudioStreamPlayer>("AudioPlayer");
        // Disabled sound mutes at -80 dB instead of skipping playback, so clips still play and
        // their finished signals still move the prompt chain along.
        audioPlayer.VolumeDb = userSettings.IsSoundEnabled() ? 0 : -80;
        RunGame();
    }
    
	private void SetupMapWithElements() {
        var gameMode = GameChooseScene.SharedInfo.gameMode;
        
        var ids = Utils.GetMapElementsIds(gameMode.GetQuizElement(), gameMode.GetRegionFlag(), true);
        
        // The round count is capped by the number of ids. For example, region 127 with 40 ids
        // gives 15, and any other region with 5 ids gives 5.
        int maxScore = Mathf.Min(GetMaxScoreLimit(gameMode.GetRegionFlag()), ids.Count);
        gameScore = new GameScore(maxScore);
        
        // count is how many ids exceed maxScore, and it is zero when there are fewer ids than the
        // limit.
        int count = ids.Count - maxScore;
        RandomHelper.RemoveIdsFromSet(ids, count);
        
        var mapElementsToSetup = mapInstance.SetupMapElements(gameMode.GetQuizElement(), ids, true);
        lottery.SetupLottery(mapElementsToSetup);
        
        mapInstance.CenterOnRegion(gameMode.GetRegionFlag());
	}

    /// <summary>
    /// Region flag 127 allows 15 rounds, and every other flag allows 8.
    /// </summary>
    private int GetMaxScoreLimit(uint region) {
        return region == 127 ? 15 : 8;
    }

    /// <summary>
    /// The first place is drawn before UpdateQuestion, because UpdateQuestion reads elementToFind's
    /// textures and name.
    /// </summary>
    private void StartGame() {
        elementToFind = lottery.DrawElement();
        UpdateQuestion();
        PlayFindQuestion();
        
        questionButton.Visible = 
            questionLabel.Visible =
            magnifierTexture.Visible = 
            true;
        
        mapInstance.EnableSelection(true);
    }
    
    private void RunGame() {
        currentRound = 1;
        SetupMapWithElements();
        StartGame();
    }

    public void OnMapSelectedSignal(Vector2 clickPosition) {
    }

    public void OnMapElementSelectedSignal(MapElement sprite) {
        AfterAnswer(sprite);
    }

    public void OnMapElementSecondSelectedSignal(MapElement sprite) {
    }
    
    /// <summary>
    /// Taps on already uncovered elements return after clearing the selection, so a found place can
    /// be tapped again with no error counted. A wrong covered element adds an error and briefly
    /// uncovers, and "try again" plays only if no clip is playing, so a prompt is not cut off.
    /// </summary>
    private void AfterAnswer(MapElement answeredSprite) {
        if (answeredSprite == null) {
            return;
        }
        mapInstance.UnselectElements();

        if (!answeredSprite.IsCovered()) {
            return;
        }
        
        if (!answeredSprite.GetPlaceDefinition().IsPlaceEqual(elementToFind.GetPlaceDefinition())) {
            gameScore.errors++;
            answeredSprite.UncoverAndCoverWithAnimation();
            if (!audioPlayer.Playing) {
                PlayAudioLocalized(audioPlayer, "try_again.mp3");
            }
            return;
        }

        // Good answer found
        gameScore.score++;
        answeredSprite.UncoverWithAnimation();
        
        lottery.EraseDrawedElement();
        
        // currentRound counts correct answers. With maxScore 8, the eighth correct tap finds
        // currentRound at 8 and ends the game before another draw.
        if (currentRound >= gameScore.maxScore) {
            GameFinished();
            return;
        }
        
        elementToFind = lottery.DrawElement();
        
        currentRound++;

        UpdateQuestion();

        PlayAudio(audioPlayer, "correct.mp3");
        // The old prompt chain is unhooked so its next step does not fire when correct.mp3 ends.
        // Then PlayFindQuestion is hooked so the next place is announced right after that sound.
        DisconnectAudio("PlayCountryName");
        DisconnectAudio("SoundFinished");
        StopAnimation();
        ConnectAudio("PlayFindQuestion");
    }

    /// <summary>
    /// Clearing elementToFind makes PlayFindQuestion and PlayCountryName return at once. The
    /// unhooked chain leaves nothing to run when game_ended.mp3 finishes.
    /// </summary>
    private void GameFinished() {
        SaveGameScoreToSharedInfo();
        DisconnectAudio("PlayCountryName");
        DisconnectAudio("PlayFindQuestion");
        PlayAudio(audioPlayer, "game_ended.mp3");
        elementToFind = null;
        findPanel.Visible = false;
        mapInstance.EnableSelection(false);
        AdsManager.GetInstance(this).ShowFullScreenAd(0.92f);
        ShowSummaryPanelWithDelay(1);
    }
    
    /// <summary>
    /// Elements without a shape texture fall back to the generic flags shape.
    /// </summary>
    private void UpdateQuestion() {
        questionShape.Texture = elementToFind.GetShapeTexture();
        if (questionShape.Texture == null) {
            questionShape.Texture = GD.Load<Texture>("res://resources/graphics/flags_shape.png");
        }
        // The previous element's scale, size and pivot are cleared so they do not carry over into
        // the new texture's layout.
        ResetQuestionItem();
        questionItem.Texture = elementToFind.GetFaceTexture();
        questionItem.SetAnchorsAndMarginsPreset(Control.LayoutPreset.Center, Control.LayoutPresetMode.KeepSize);
        // With the pivot at the centre, the scale set below grows the item around the middle of
        // the shape.
        questionItem.RectPivotOffset = questionItem.RectSize / 2.0f;
        
        questionItem.RectScale = GetScaleBasedOnShapeTexture(questionShape, questionItem.Texture.GetSize().Aspect());

        questionLabel.Text = TranslationServer.Translate("FIND") + ": " + elementToFind.GetPlaceName();
    }

    /// <summary>
    /// The item is fitted by height when the control is wider than the item's aspect, and by width
    /// otherwise, as a ratio of control size to shape texture size. For example, a 200x100 control
    /// (aspect 2), an item aspect of 1.5 and a 400x250 shape give 100/250 = 0.4.
    /// </summary>
    private Vector2 GetScaleBasedOnShapeTexture(TextureRect shapeControl, float itemTextureAspectRatio) {
        var shapeTextureSize = shapeControl.Texture.GetSize();
        if (shapeControl.RectSize.Aspect() > itemTextureAspectRatio) {
            return Vector2.One * (shapeControl.RectSize.y / shapeTextureSize.y);
        }
        
        return Vector2.One * (shapeControl.RectSize.x / shapeTextureSize.x);
    }

    private void ResetQuestionItem() {
        questionItem.Texture = null;
        questionItem.RectScale = Vector2.One;
        questionItem.RectSize = questionItem.RectPivotOffset = questionItem.RectPosition = Vector2.Zero;
    }

    private void OnQuestionButtonClick() {
        PlayFindQuestion();
    }

    /// <summary>
    /// A tap is ignored while any clip plays or after the game ended. The method unhooks itself
    /// because AfterAnswer may have hooked it to the finished signal.
    /// </summary>
    private void PlayFindQuestion() {
        if (audioPlayer.Playing || elementToFind == null) {
            return;
        }
        DisconnectAudio("PlayFindQuestion");
        animatedSprite.Play("part1");
        PlayAudioLocalized(audioPlayer, "find.mp3");
        ConnectAudio("PlayCountryName");
    }

    /// <summary>
    /// Unhooking first makes this run once per prompt. With an empty sound name the chain stops
    /// here and SoundFinished is never hooked.
    /// </summary>
    private void PlayCountryName() {
        DisconnectAudio("PlayCountryName");
        if (elementToFind == null) {
            return;
        }
        
        var element = elementToFind.GetPlaceDefinition().GetSoundFileName();
        if (element == "") {
            return;
        }
        
        PlayAudioLocalized(audioPlayer, element);
        ConnectAudio("SoundFinished");
    }

    private void SoundFinished() {
        DisconnectAudio("SoundFinished");
        StopAnimation();
    }

    /// <summary>
    /// Rewinding to part1, frame 0 makes the next Play("part1") start the magnifier animation from
    /// the beginning.
    /// </summary>
    private void StopAnimation() {
        animatedSprite.Stop();
        animatedSprite.Animation = "part1";
        animatedSprite.Frame = 0;
    }

    private void Animation1Finished() {
        animatedSprite.Play("part2");
    }

    /// <summary>
    /// The IsConnected checks make connect and disconnect repeatable, since Godot reports an error
    /// when the same signal, target and method are connected twice.
    /// </summary>
    private void ConnectAudio(string method) {
        if (!audioPlayer.IsConnected("finished", this, method)) {
            audioPlayer.Connect("finished", this, method);
        }
    }

    private void DisconnectAudio(string method) {
        if (audioPlayer.IsConnected("finished", this, method)) {
            audioPlayer.Disconnect("finished", this, method);
        }
    }
}
