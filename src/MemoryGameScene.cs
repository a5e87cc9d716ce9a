/*
 * Runs the memory game. It picks map element ids for the current game mode, doubles each into a
 * pair, shuffles them and lays out a grid of MemoryButton cards. Clicks fill the firstUncover and
 * secondUncover slots. The buttons' uncover signal triggers the match check, and their cover
 * signal clears the slots. A matched pair is hidden and taken off the remaining count, and the
 * score tracks matches and mismatches until the count reaches zero. A mismatched pair stays face
 * up until the next click or screen touch covers both cards.
 */
using Godot;
using System.Collections.Generic;

public class MemoryGameScene : GameScene
{
    private static readonly float margin = 10.0f;

    private MemoryButton firstUncover;
    private MemoryButton secondUncover;
    private Control buttonContainer;

    private Vector2 buttonSize;
    private Vector2 buttonPosition;

    private int columnsCount;
    private int rowsCount;
    /// <summary>
    /// Starts as the number of cards on the grid and drops by two per match; reaching zero ends the
    /// game.
    /// </summary>
    private int itemsToUncover;

    public override void _Ready()
    {
        base._Ready();

        TextureButton exitButton = GetNode<TextureButton>("GuiLayer/ExitButton");
        exitButton.Connect("pressed", this, "CloseScene");

        buttonContainer = GetNode<Control>("GuiLayer/ButtonContainer");

        // The argument is evaluated first, and it sets itemsToUncover; GameScore then takes the
        // pair count, for example 24 cards give 12.
        CreateMemoryButtons(GetCardPlaceDefinitions());

        gameScore = new GameScore(itemsToUncover / 2);
    }

    private PlaceDefinition[] GetCardPlaceDefinitions()
    {
        GameMode gameMode = GameChooseScene.SharedInfo.gameMode;
        uint qeBaseDefinition = gameMode.GetQuizElement();
        var ids = Utils.GetMapElementsIds(qeBaseDefinition, gameMode.GetRegionFlag(), false);

        // The grid size depends on how many ids exist, and surplus ids are removed at random to
        // leave one per pair. For example, 20 ids with a 6x4 grid drop 8 and keep 12.
        CalculateGameSize(ids.Count);
        int idsToRemove = ids.Count - itemsToUncover / 2;
        if (idsToRemove > 0)
        {
            RandomHelper.RemoveIdsFromSet(ids, idsToRemove);
        }

        // The id set is copied into both halves of the array, so every id appears exactly twice
        // before shuffling.
        int[] arrayTen = new int[ids.Count * 2];
        ids.CopyTo(arrayTen);
        ids.CopyTo(arrayTen, ids.Count);
        arrayTen = RandomHelper.GetRandomizedIds(arrayTen);

        PlaceDefinition[] definitions = new PlaceDefinition[itemsToUncover];
        for (int i = 0; i < itemsToUncover; i++)
        {
            definitions[i] = Utils.GetPlaceDefinition(qeBaseDefinition, arrayTen[i]);
        }

        return definitions;
    }

    private void CalculateGameSize(int elementsCount)
    {
        // 12 or more ids give 6x4 (24 cards), 6–11 give 4x3 (12 cards), and fewer give 4x2 (8
        // cards).
        if (elementsCount >= 12)
        {
            columnsCount = 6;
            rowsCount = 4;
        }
        else if (elementsCount >= 6)
        {
            columnsCount = 4;
            rowsCount = 3;
        }
        else
        {
            columnsCount = 4;
            rowsCount = 2;
        }
        itemsToUncover = columnsCount * rowsCount;
    }

    private void CreateMemoryButtons(PlaceDefinition[] definitions)
    {
        Vector2 size = CalculateButtonSize();
        PackedScene memoryButtonScene = GD.Load<PackedScene>("res://classes/scenes/memoryGame/MemoryButton.tscn");

        int i = 0;
        uint qeBaseDefinition = GameChooseScene.SharedInfo.gameMode.GetQuizElement();
        foreach (PlaceDefinition placeDef in definitions)
        {
            MemoryButton button = memoryButtonScene.Instance() as MemoryButton;
            buttonContainer.AddChild(button);
            button.SetupMemoryButton(qeBaseDefinition, placeDef, size, CalculateButtonPosition(i, size.x));

            // The button is bound as an argument, so one ClickCallback serves every card.
            button.Connect("button_up", this, "ClickCallback", new Godot.Collections.Array(button));
            button.Connect("CoverMemoryButtonSignal", this, nameof(OnCoverMemoryButton));
            button.Connect("UncoverMemoryButtonSignal", this, nameof(OnUncoverMemoryButton));
            i++;
        }
    }

    private Vector2 CalculateButtonSize()
    {
        float width = buttonContainer.RectSize.x;
        float height = buttonContainer.RectSize.y;
        // Cards are square and take the smaller fit. For example, a 1000x600 container with 6x4
        // gives (990/6)-10 = 155 and 150-10 = 140, so 140.
        float buttonX = (width - margin) / columnsCount - margin;
        float buttonY = (height / rowsCount) - margin;
        float size = Mathf.Min(buttonX, buttonY);

        buttonSize.x = buttonSize.y = size;
        return buttonSize;
    }

    private Vector2 CalculateButtonPosition(int buttonNo, float buttonSizeX)
    {
        float halfColumns = (columnsCount - 1) * 0.5f;
        // Columns are centred in the container: with 6 columns halfColumns is 2.5, so column 0
        // sits 2.5 steps left of centre. Rows start at y = 0 and step by card size plus margin,
        // since cards are square.
        buttonPosition.x = (buttonNo % columnsCount - halfColumns) * (buttonSizeX + margin) + (buttonContainer.RectSize.x - buttonSizeX) / 2;
        buttonPosition.y = buttonNo / columnsCount * (buttonSizeX + margin);

        return buttonPosition;
    }

    public void ClickCallback(MemoryButton button)
    {
        // Clicks during a flip or hide are ignored.
        if (button.HasRunningAnimation())
        {
            return;
        }

        // The first click picks a card and the second a different one. A click on the already
        // chosen single card, or any click while both are set, goes to CoverBothButtons.
        if (firstUncover == null)
        {
            firstUncover = button;
            button.UncoverButton();
        }
        else if (secondUncover == null && firstUncover != button)
        {
            secondUncover = button;
            button.UncoverButton();
        }
        else
        {
            CoverBothButtons();
        }
    }

    public void OnUncoverMemoryButton(MemoryButton button)
    {
        // Only the second card's uncover signal runs the check; the first card's signal returns
        // here.
        if (firstUncover == null || secondUncover != button)
        {
            return;
        }

        if (firstUncover.GetResourceString().Equals(secondUncover.GetResourceString()))
        {
            firstUncover.RunHideAnimation();
            secondUncover.RunHideAnimation();
            // The slots are cleared at once, so new cards can be picked while the hide animation
            // plays.
            firstUncover = secondUncover = null;
            itemsToUncover -= 2;
            gameScore.score++;
            PlayAudio("correct.mp3");

            if (itemsToUncover <= 0)
            {
                AfterGameEnded();
            }
        }
        else
        {
            // On a mismatch both cards stay face up. The next click or touch covers them, and
            // their cover signals then clear the slots.
            gameScore.errors++;
        }
    }

    private void AfterGameEnded()
    {
        SaveGameScoreToSharedInfo();
        PlayAudio("game_ended.mp3");
        AdsManager.GetInstance(this).ShowFullScreenAd(0.92f);
        ShowSummaryPanelWithDelay(1.0f);
    }

    public void OnCoverMemoryButton(MemoryButton button)
    {
        // Runs at the midpoint of each cover flip; clearing the slot lets the next click start a
        // new pair.
        if (firstUncover == button)
        {
            firstUncover = null;
        }
        else if (secondUncover == button)
        {
            secondUncover = null;
        }
    }

    public override void _UnhandledInput(InputEvent inputEvent)
    {
        base._UnhandledInput(inputEvent);

        // Any unhandled touch or drag also closes an open mismatched pair.
        if (inputEvent is InputEventScreenTouch || inputEvent is InputEventScreenDrag)
        {
            CoverBothButtons();
        }
    }

    private void CoverBothButtons()
    {
        // Both slots must be filled and both flips finished. A pair that is still opening is not
        // covered, and a single open card stays open.
        if (firstUncover != null && secondUncover != null && !firstUncover.HasRunningAnimation() && !secondUncover.HasRunningAnimation())
        {
            firstUncover.CoverButton();
            secondUncover.CoverButton();
        }
    }
}
