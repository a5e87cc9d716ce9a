/*
 * Runs the matching game. It builds a left column of items and a right column whose order comes
 * from RandomHelper; the two items of each pair share a country id as their match id. A touch on
 * an unmatched item starts a line, drag events move its end through LinesNode, and releasing over
 * an item with the same match id scores the pair. Only one finger drives a line at a time. When
 * the matched count reaches the score maximum, the result is saved, an ad is requested and the
 * summary is shown.
 */
using System;
using System.Collections.Generic;
using Godot;

public class ItemMatchingGameScene : GameScene
{
    /// <summary>
    /// Touch index of the finger drawing the current line; -1 when no line is being drawn.
    /// </summary>
    private int currentDragIndex = -1;
    private int itemsMatched;
    private Control container;
    private LinesNode linesNode;
    /// <summary>
    /// Scratch vectors reused by the size and position helpers; as structs they are returned by
    /// value.
    /// </summary>
    private Vector2 itemSize, itemPosition;
    private MatchItem startingMatchItem;
    private const int buttonSpace = 20;
    private AnimatedHelpButton animatedHelpButton;

    public override void _Ready()
    {
        base._Ready();

        container = GetNode<Control>("GuiLayer/ItemPanel/Container");
        linesNode = GetNode<LinesNode>("LinesNode");

        TextureButton exitButton = GetNode<TextureButton>("GuiLayer/ExitButton");
        _ = exitButton.Connect("pressed", this, "CloseScene");

        animatedHelpButton = GetNode<AnimatedHelpButton>("GuiLayer/HelpButton");
        _ = animatedHelpButton.Connect("pressed", this, "OnHelpButtonClick");

        CreateItems();
    }

    private void AfterGameEnded()
    {
        PlayAudio("game_ended.mp3");
        // Saving before the summary appears sets wasBestScore, which the choose screen reads when
        // it is opened again.
        SaveGameScoreToSharedInfo();

        AdsManager.GetInstance(this).ShowFullScreenAd(0.92f);

        ShowSummaryPanel();
    }

    private void OnHelpButtonClick()
    {
        animatedHelpButton.PlaySpeakAnimation("connect_items.mp3");
    }

    private void CreateItems()
    {
        // Pairs are built from the left-side elements; the right side always shows the matching
        // country, as its flag or its shape.
        GameMode gameMode = GameChooseScene.SharedInfo.gameMode;
        (uint left, uint right) = GetLeftAndRightQuizElement(gameMode.GetQuizElement());

        //items on the left side
        HashSet<int> leftIds = Utils.GetMapElementsIds(left, gameMode.GetRegionFlag(), false);
        //special case: famous places without a country cannot be matched
        if (left == (uint)QuizElementEnum.famousPlace)
        {
            leftIds.RemoveWhere((int id) => !DefinitionManager.GetFamousPlaceDefinition(id).HasCountry());
        }

        // Caps the pairs at 3, 4 or 5; with 3 or fewer elements available each of them is used.
        int gameSize = CalculateGameSize(leftIds.Count);

        // Built once the pair count is known; CheckAndHandleMatching ends the game when the number
        // of matches reaches its maxScore.
        gameScore = new GameScore(gameSize);

        // Example: 7 elements give 4 pairs, so 3 ids are removed, leaving exactly gameSize ids for
        // the loop below.
        int itemsToRemoveCount = leftIds.Count - gameSize;
        if (itemsToRemoveCount > 0)
        {
            RandomHelper.RemoveIdsFromSet(leftIds, itemsToRemoveCount);
        }

        int[] itemIds = new int[leftIds.Count];
        leftIds.CopyTo(itemIds);
        // The right column uses the same ids in the order RandomHelper returns, so rows on the two
        // sides need not line up.
        int[] rightIds = RandomHelper.GetRandomizedIds(itemIds);

        Vector2 itemButtonSize = CalculateItemSize(gameSize);

        PackedScene buttonScene = GD.Load<PackedScene>("res://classes/scenes/itemMatching/MatchItem.tscn");
        for (int i = 0; i < gameSize; i++)
        {
            PlaceDefinition leftPlaceDef = Utils.GetPlaceDefinition(left, itemIds[i]);
            // Both sides use the country id as the match id, so a famous place compares equal to
            // its country's shape or flag.
            int matchIdLeft = GetCorrespondingPlaceDefinition(left, itemIds[i]).GetId();
            CreateAndAddMatchItem(left, leftPlaceDef, matchIdLeft, buttonScene, itemButtonSize, i, false);

            // The right id is turned into its country definition through the left element and then
            // drawn as the right element; for example, a famous place shows up as its country's
            // flag.
            PlaceDefinition rightPlaceDef = GetCorrespondingPlaceDefinition(left, rightIds[i]);
            int matchIdRight = rightPlaceDef.GetId();
            CreateAndAddMatchItem(right, rightPlaceDef, matchIdRight, buttonScene, itemButtonSize, i, true);
        }
    }

    /// <summary>
    /// 3 or fewer gives that many, 11 or more gives 5, anything between gives 4.
    /// </summary>
    private int CalculateGameSize(int elementsCount)
    {
        if (elementsCount <= 3)
        {
            return elementsCount;
        }
        if (elementsCount >= 11)
        {
            return 5;
        }
        return 4;
    }

    /// <summary>
    /// Countries pairs famous places with country shapes, famous places pairs them with flags, and
    /// every other element pairs flags with country shapes.
    /// </summary>
    private (uint, uint) GetLeftAndRightQuizElement(uint qe)
    {
        if (qe == (uint)QuizElementEnum.country)
        {
            return ((uint)QuizElementEnum.famousPlace, (uint)QuizElementEnum.country);
        }
        if (qe == (uint)QuizElementEnum.famousPlace)
        {
            return ((uint)QuizElementEnum.famousPlace, (uint)QuizElementEnum.flag);
        }
        return ((uint)QuizElementEnum.flag, (uint)QuizElementEnum.country);
    }

    private PlaceDefinition GetCorrespondingPlaceDefinition(uint quizElement, int id)
    {
        if (quizElement == (uint)QuizElementEnum.famousPlace)
        {
            // A famous place is matched through its country, so its id is first turned into its
            // country definition.
            return DefinitionManager.GetCountryDefinition(DefinitionManager.GetFamousPlaceDefinition(id).GetCountryId());
        }
        return DefinitionManager.GetCountryDefinition(id);
    }

    private void CreateAndAddMatchItem(uint qe, PlaceDefinition placeDef, int matchId, PackedScene matchItemScene, Vector2 buttonSizeVec, int buttonNo, bool isOnRight)
    {
        // The item is added to the container before SetupMatchItem, so its _Ready has already
        // fetched the child nodes that setup uses.
        object buttonNode = matchItemScene.Instance();
        MatchItem matchItem = buttonNode as MatchItem;
        container.AddChild(matchItem);
        matchItem.SetupMatchItem(qe, placeDef, buttonSizeVec, CalculateItemPosition(buttonNo, buttonSizeVec.x, isOnRight), isOnRight);
        matchItem.SetMatchId(matchId);
    }

    private Vector2 CalculateItemPosition(int buttonNo, float buttonSizeX, bool isOnRight)
    {
        // Right items sit flush with the container's right edge. Rows step by item size plus
        // spacing, using the width as the height because items are square.
        itemPosition.x = isOnRight ? container.RectSize.x - buttonSizeX : 0;

        itemPosition.y = buttonNo * (buttonSizeX + buttonSpace);

        return itemPosition;
    }

    private Vector2 CalculateItemSize(int itemsCount)
    {
        // Splits the container height into equal squares with gaps between them: a height of 600
        // and 4 items give (600 - 3*20) / 4 = 135.
        float size = ((container.RectSize.y - ((itemsCount - 1) * buttonSpace)) / itemsCount);
        itemSize.x = itemSize.y = size;

        return itemSize;
    }

    public override void _Input(InputEvent inputEvent)
    {
        base._Input(inputEvent);
        if (inputEvent is InputEventScreenTouch touch)
        {
            HandleTouchEvent(touch);
            return;
        }
        if (inputEvent is InputEventScreenDrag drag)
        {
            HandleDragEvent(drag);
        }
    }

    private void HandleTouchEvent(InputEventScreenTouch touch)
    {
        if (touch.Pressed)
        {
            // A new press is ignored while another finger is already drawing.
            if (currentDragIndex >= 0)
            {
                return;
            }
            startingMatchItem = GetItemAtPosition(
                container, touch.Position) as MatchItem;
            // Empty spots and matched items start no line.
            if ((startingMatchItem == null) || startingMatchItem.IsAlreadyMatched())
            {
                return;
            }
            linesNode.ResetCurrentLine(startingMatchItem.GetConnectorPosition());
            currentDragIndex = touch.Index;
        }
        else
        {
            // Only the finger that started the line can end it.
            if (touch.Index != currentDragIndex)
            {
                return;
            }

            MatchItem item = GetItemAtPosition(container, touch.Position) as MatchItem;
            CheckAndHandleMatching(item);

            // Collapses the live line to zero length at the origin, so only the saved lines stay
            // drawn.
            linesNode.ResetCurrentLine(Vector2.Zero);
            startingMatchItem = null;
            currentDragIndex = -1;
        }
        // Redraws so that the new line start or the reset shows at once.
        linesNode.Update();
    }

    private void CheckAndHandleMatching(MatchItem item)
    {
        // Releasing on nothing, or on the starting item, does nothing and counts no error.
        if ((item == null) || (startingMatchItem == null) || (item == startingMatchItem))
        {
            return;
        }
        //is the item already matched?
        if (item.IsAlreadyMatched() || startingMatchItem.IsAlreadyMatched())
        {
            return;
        }

        // A wrong pair only adds an error; both items stay free to be matched again.
        if (item.GetMatchId() != startingMatchItem.GetMatchId())
        {
            gameScore.errors++;
            return;
        }
        gameScore.score++;
        itemsMatched++;
        linesNode.SaveMatchedLine(item.GetConnectorPosition(), startingMatchItem.GetConnectorPosition());
        item.SetMatched();
        item.ShowMatchEffect();
        startingMatchItem.SetMatched();
        startingMatchItem.ShowMatchEffect();

        // Reaching maxScore matches ends the game instead of playing the correct sound.
        if (itemsMatched < gameScore.maxScore)
        {
            PlayAudio("correct.mp3");
        }
        else
        {
            AfterGameEnded();
        }
    }

    private void HandleDragEvent(InputEventScreenDrag drag)
    {
        // Drags from other fingers are ignored, as are all drags when no line has started and
        // currentDragIndex is -1.
        if (drag.Index != currentDragIndex)
        {
            return;
        }
        linesNode.SetCurrentLineEnd(drag.Position);
        linesNode.Update();
    }
}
