/*
 * Drives the level selection screen for one game type, taking the game type, the last played mode
 * and the best-score flag from static SharedInfo fields that other scenes set. _Ready wires the
 * buttons, picks which quiz element to show, sets up the badge, enables each level button from
 * stored scores and then runs the entry animations. Pressing a level stores its mode in
 * SharedInfo. It then opens the game scene, or the protection panel when the quiz element is not
 * purchased; that panel's success signal opens the parents menu. A static map of unfinished quiz
 * elements per game type lasts between visits, so a badge earned since the last visit gets its
 * grant animation.
 */
using Godot;
using System;
using System.Collections.Generic;

public class GameChooseScene : BaseScene
{
    /// <summary>
    /// These fields are static, so their values outlive scene changes: StartGame writes gameMode
    /// and GameScene writes wasBestScore before leaving, and this screen reads both when it is
    /// built again.
    /// </summary>
    public static class SharedInfo
    {
        public static uint gameType;
        public static GameMode gameMode;
        public static bool wasBestScore;
    }

    private CanvasLayer guiLayer;
    private UpperPanel upperPanel;
    private Badge badge;
    private ProtectionPanel protectionPanel;
    /// <summary>
    /// For each game type, holds the quiz elements whose modes were not all scored when this screen
    /// last set up its badge. It is static so it persists across visits, and it is empty until the
    /// first visit.
    /// </summary>
    private static Dictionary<uint, List<uint>> nonGrantedBadges = new Dictionary<uint, List<uint>> { };

    public override void _Ready()
    {
        base._Ready();

        guiLayer = GetNode<CanvasLayer>("GuiLayer");

        TextureButton exitButton = guiLayer.GetNode<TextureButton>("ExitButton");
        _ = exitButton.Connect("pressed", this, "CloseScene");

        upperPanel = guiLayer.GetNode<UpperPanel>("UpperPanel");
        _ = upperPanel.Connect("QeButtonPressedSignal", this, "QeButtonPressed");

        badge = GetNode<Badge>("GuiLayer/Badge");

        protectionPanel = guiLayer.GetNode<ProtectionPanel>("ProtectionPanel");
        _ = protectionPanel.Connect("ParentProtectionPassedOkSignal", this, "OpenMenuForParents");

        // Chosen first because the tab selection, the badge and the visible container all depend
        // on it.
        uint currentQe = GetCurrentQe();

        upperPanel.ToogleSelection(currentQe);

        SetupBadgeAndRunAnimationIfNeeded(currentQe);

        ShowProperButtonConainer(currentQe);
        SetupLevelButtons();
        upperPanel.RunAnimation();
        // Must run before RunBestScoreAnimation, which clears the wasBestScore flag that
        // RunMapAnimation checks to skip itself.
        RunMapAnimation();

        RunBestScoreAnimation();
    }

    public void OpenMenuForParents()
    {
        OpenNewScene("ForParentsMenu.tscn");
    }

    private void SetupLevelButtons()
    {
        IapManager iapManager = IapManager.GetInstance(this);
        Godot.Collections.Array<uint> quizElements = GameModeManager.GetQuizElements(SharedInfo.gameType);
        upperPanel.SetupQeButtons(quizElements);

        foreach (uint qe in quizElements)
        {
            LevelButtonContainer levelButtonContainer = GetLevelButtonsContainer(qe);
            levelButtonContainer.HideAllButtons();

            List<GameMode> gameModes = GameModeManager.GetGameModes(SharedInfo.gameType, qe);

            // The first mode of each quiz element is always enabled, and each later one only when
            // the one before it has a score. For modes A (scored), B (unscored) and C, A and B are
            // enabled, B pulses as the next to play, and C is disabled.
            bool isEnabled = true;
            foreach (GameMode gameMode in gameModes)
            {
                long gameModeId = gameMode.GetModeId();
                LevelButton levelButton = levelButtonContainer.GetLevelButton(gameMode.GetRegionFlag());

                bool hasScore = GameScoreStorage.HasGameScore(gameModeId);
                // The locked argument is the negated purchase state, and SetupLevelButton shows
                // the lock only on enabled buttons.
                levelButton.SetupLevelButton(isEnabled, GetStarsCountToShow(gameModeId, hasScore), !iapManager.IsGameModePurchased(qe));

                if (isEnabled && !hasScore)
                {
                    levelButton.RunPulseAnimation();
                }

                isEnabled = hasScore;

                // The bound array passes this mode's id to StartGame as its argument.
                _ = levelButton.Connect("pressed", this, "StartGame", new Godot.Collections.Array { gameModeId });
            }
        }
    }

    private void RunBestScoreAnimation()
    {
        if (!SharedInfo.wasBestScore)
        {
            return;
        }
        // Cleared here so the stars play once per return from a game, not on every rebuild.
        SharedInfo.wasBestScore = false;
        if (SharedInfo.gameMode == null)
        {
            return;
        }
        LevelButtonContainer levelButtonContainer = GetLevelButtonsContainer(SharedInfo.gameMode.GetQuizElement());
        LevelButton levelButton = levelButtonContainer.GetLevelButton(SharedInfo.gameMode.GetRegionFlag());
        levelButton.RunStarsAnimation();
    }

    private void SetupBadge(uint qe)
    {
        badge.gameType = (GameTypeEnum)SharedInfo.gameType;
        badge.quizElement = (QuizElementEnum)qe;
        badge.SetupBadge();
    }

    private void SetupBadgeAndRunAnimationIfNeeded(uint qe)
    {
        SetupBadge(qe);
        //run animation if needed
        if (badge.IsGranted() && nonGrantedBadges.ContainsKey(SharedInfo.gameType))
        {
            // A badge that is granted now, and whose quiz element was listed as unfinished on the
            // last visit, was earned since then; only that case animates.
            List<uint> nonGrantedBadgeQeInSelectedGameType = nonGrantedBadges[SharedInfo.gameType];
            if (nonGrantedBadgeQeInSelectedGameType != null)
            {
                if (nonGrantedBadgeQeInSelectedGameType.Contains((uint)qe))
                {
                    badge.RunGrantAnimation(0);
                }
            }
        }
        //   and rebuild the list of non granted badges
        RebuildListOfNonGrantedBadges();
    }

    /// <summary>
    /// Recomputes the entry for the current game type from stored scores, so the next visit can
    /// compare against it.
    /// </summary>
    private void RebuildListOfNonGrantedBadges()
    {
        if (nonGrantedBadges.ContainsKey(SharedInfo.gameType))
        {
            nonGrantedBadges[SharedInfo.gameType].Clear();
        }
        else
        {
            nonGrantedBadges.Add(SharedInfo.gameType, new List<uint> { });
        }

        Godot.Collections.Array<uint> quizElements = GameModeManager.GetQuizElements(SharedInfo.gameType);
        foreach (uint qe in quizElements)
        {
            List<GameMode> gameModes = GameModeManager.GetGameModes(SharedInfo.gameType, qe);

            if (GameScoreStorage.HasAllScoreFor(gameModes))
            {
                continue;
            }
            //this qe is not granted - add it to the non granted list
            nonGrantedBadges[SharedInfo.gameType].Add(qe);
        }
    }

    private int GetStarsCountToShow(long gameModeId, bool hasScore)
    {
        // An unscored mode shows zero stars; otherwise the game type's wrapper turns the stored
        // score into a star count.
        if (!hasScore)
        {
            return 0;
        }
        GameScore gameScore = GameScoreStorage.GetGameScore(gameModeId);
        GameTypeWrapper gameTypeWrapper = GameTypeWrapper.GetWrapper(SharedInfo.gameType);
        return gameTypeWrapper.CalculateStarsCountForScore(gameScore);
    }

    private void RunMapAnimation()
    {
        if (SharedInfo.wasBestScore || SharedInfo.gameMode != null)
        {
            //back from game scene - no need for this animation
            return;
        }
        TextureRect map = guiLayer.GetNode<TextureRect>("Map");
        SceneTreeTween sceneTreeTween = CreateTween();
        _ = sceneTreeTween
            .SetEase(Godot.Tween.EaseType.Out)
            .SetTrans(Godot.Tween.TransitionType.Back);

        // Grows the map from a tenth of its size to full size over 0.8 seconds, with an ease that
        // overshoots.
        map.RectScale = Vector2.One * 0.1f;
        _ = sceneTreeTween.TweenProperty(map, "rect_scale", Vector2.One, 0.8f);
    }

    private uint GetCurrentQe()
    {
        // With no previous game, or one from another game type, the first quiz element is shown.
        // Otherwise the last played mode's tab is shown, so returning from a game keeps the same
        // tab.
        if ((SharedInfo.gameMode == null) || (SharedInfo.gameMode.GetGameType() != SharedInfo.gameType))
        {
            return GameModeManager.GetQuizElements(SharedInfo.gameType)[0];
        }
        return SharedInfo.gameMode.GetQuizElement();
    }

    /// <summary>
    /// Switching tabs only swaps the visible container and the badge; every level button was
    /// already set up in _Ready.
    /// </summary>
    private void QeButtonPressed(uint qe)
    {
        ShowProperButtonConainer(qe);
        SetupBadge(qe);
    }

    private void ShowProperButtonConainer(uint qe)
    {
        // Hides every container first so that only the one for qe stays visible.
        foreach (object node in guiLayer.GetChildren())
        {
            if (node is LevelButtonContainer container)
            {
                container.Visible = false;
            }
        }
        LevelButtonContainer levelButtonContainer = GetLevelButtonsContainer(qe);
        levelButtonContainer.Visible = true;
    }

    private void StartGame(long gameModeId)
    {
        // Set before the purchase check, so a locked pick also becomes the remembered mode.
        SharedInfo.gameMode = new GameMode(gameModeId);

        if (IapManager.GetInstance(this).IsGameModePurchased(SharedInfo.gameMode.GetQuizElement()))
        {
            GameTypeWrapper gameTypeWrapper = GameTypeWrapper.GetWrapper(SharedInfo.gameType);
            string gameSceneName = gameTypeWrapper.GetGameSceneName();
            OpenNewScene(gameSceneName);
        }
        else
        {
            protectionPanel.OpenPanel();
        }
    }

    private LevelButtonContainer GetLevelButtonsContainer(uint qe)
    {
        foreach (object node in guiLayer.GetChildren())
        {
            if (node is LevelButtonContainer container)
            {
                if ((uint)container.quizElement == qe)
                {
                    return container;
                }
            }
        }
        // Reached when no child container carries qe.
        return null;
    }

    /// <summary>
    /// When the protection panel is visible, exit closes only the panel; a second exit leaves the
    /// scene.
    /// </summary>
    public override void CloseScene()
    {
        if (protectionPanel.Visible)
        {
            protectionPanel.Visible = false;
            return;
        }
        base.CloseScene();
    }
}
