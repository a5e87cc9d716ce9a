/*
 * Drag-and-drop shape matching game. For every map element id of the current quiz mode and region,
 * a hidden ItemShape is added to the GUI layer and a matching ItemToMatch is added to a horizontal
 * scroll strip. Three shapes are visible at once: a big main shape in the center and a small shape
 * on each side. The view moves around shapeItems as a ring through taps on the side shapes,
 * swipes, and the scroll buttons, which scroll the strip. Dropping a strip item on the main shape
 * either uncovers it, when the texture names match, or counts an error. When every shape is
 * matched, the score is saved and a summary follows after 0.5 seconds.
 */
using Godot;
using System;
using System.Collections.Generic;
using Godot.Collections;

public class ShapeMatchingGameScene : GameScene {
    private SceneTreeTween tween;

    private CanvasLayer guiLayer;
    private ItemShape mainShape, leftShape, rightShape;
    /// <summary>
    /// Holds the shapes in randomized id order; mainShapeIndex and GetNextIndex index into this
    /// list.
    /// </summary>
    private Array<ItemShape> shapeItems = new Array<ItemShape>();
    private float smallItemYPos = 150;
    private Vector2 mainShapePos = new Vector2(0, 100);
    
    private ScrollContainer scrollContainer;
    private HBoxContainer itemContainer;
    private Vector2 deltaPosition;
    private ItemToMatch draggedItemToMatch;
    private int shapesMatched = 0;
    /// <summary>
    /// Touch index of the finger currently dragging an item, or -1 when none; only one drag is
    /// tracked at a time.
    /// </summary>
    private int currentDragIndex = -1;
    /// <summary>
    /// Starts at 1 so the left neighbour is index 0 and the right neighbour is index 2.
    /// </summary>
    private int mainShapeIndex = 1;

    private SwipeDetector swipeDetector;
    private TextureButton scrollLeft;
    private TextureButton scrollRight;
    /// <summary>
    /// Pixels added to the strip's horizontal scroll each frame: -12, 12, or 0 when no scroll
    /// button is held.
    /// </summary>
    private int scrollDirection;

    public override void _Ready() {
        base._Ready();
    
        guiLayer = GetNode<CanvasLayer>("GuiLayer");
        guiLayer.GetNode<TextureButton>("ExitButton").Connect("pressed", this, nameof(CloseScene));
    
        scrollContainer = guiLayer.GetNode<ScrollContainer>("ScrollContainer");
        itemContainer = scrollContainer.GetNode<HBoxContainer>("ItemContainer");

        swipeDetector = GetNode<SwipeDetector>("SwipeDetector");
        swipeDetector.Connect("SwipedSignal", this, nameof(SwipeGestureDetected));
        // Swipes are only detected in the top 60% of the screen; for example, on a 1000-pixel-high
        // screen that is y from 0 to 600.
        swipeDetector.SetDetectionRect(new Rect2(0, 0, Utils.GetScreenWidth(), Utils.GetScreenHeight() * 0.6f));

        scrollLeft = GetNode<TextureButton>("GuiLayer/LeftButton");
        scrollLeft.Connect("button_down", this, nameof(ScrollLeft));
        scrollLeft.Connect("button_up", this, nameof(ScrollEnded));
        scrollRight = GetNode<TextureButton>("GuiLayer/RightButton");
        scrollRight.Connect("button_down", this, nameof(ScrollRight));
        scrollRight.Connect("button_up", this, nameof(ScrollEnded));

        // Deferred, so shape setup runs at idle time after the current _Ready processing finishes.
        CallDeferred(nameof(SetupShapesAndItems));
    }

    private void ScrollLeft() {
        scrollDirection = -12;
    }

    private void ScrollRight() {
        scrollDirection = 12;
    }
    
    private void ScrollEnded() {
        scrollDirection = 0;
    }

    public override void _Process(float delta) {
        if (scrollDirection == 0) {
            return;
        }
        scrollContainer.ScrollHorizontal += scrollDirection;
    }

    private void SetupShapesAndItems() {
        int[] randomizedIds = GetRandomizedIds();
        
        // The score is sized to the total number of shapes in play.
        gameScore = new GameScore(randomizedIds.Length);
        
        PackedScene itemShapeScene = GD.Load<PackedScene>("res://classes/scenes/shapeMatching/ItemShape.tscn");
        PackedScene itemToMatchScene = GD.Load<PackedScene>("res://classes/scenes/shapeMatching/ItemToMatch.tscn"); 
        
        foreach (var id in randomizedIds) {
            PlaceDefinition def = Utils.GetPlaceDefinition(GameChooseScene.SharedInfo.gameMode.GetQuizElement(), id);
            SetupItemShape(itemShapeScene, def);
            SetupItemToMatch(itemToMatchScene, def);
        }
        
        SetupVisibleShapes();
        
        // Raise moves each node to the end of its parent's children, so the strip and scroll
        // buttons draw above the shapes just added to guiLayer.
        scrollContainer.Raise();
        scrollLeft.Raise();
        scrollRight.Raise();
        // Both lists were built in the same id order, so the strip is shuffled to stop items from
        // lining up with the shapes.
        RandomizeItemContainer();
    }
    
    private void SetupItemShape(PackedScene itemShapeScene, PlaceDefinition placeDef) {
        ItemShape itemShape = (ItemShape) itemShapeScene.Instance();
        guiLayer.AddChild(itemShape);
        shapeItems.Add(itemShape);
        itemShape.Connect("ItemShapeClickSignal", this, nameof(OnItemShapeClick));
        itemShape.SetupHiddenShape(GameChooseScene.SharedInfo.gameMode.GetQuizElement(), placeDef);
    }
    
    private void SetupItemToMatch(PackedScene itemToMatchScene, PlaceDefinition placeDef) {
        ItemToMatch itemToMatch = (ItemToMatch) itemToMatchScene.Instance();
        itemContainer.AddChild(itemToMatch);
        itemToMatch.SetupItemToMatch(GameChooseScene.SharedInfo.gameMode.GetQuizElement(), placeDef);
    }
    
    private void RandomizeItemContainer() {
        Godot.Collections.Array itemList = itemContainer.GetChildren();
        itemList.Shuffle();
        // Only ItemToMatch children are moved, each to its position in the shuffled list; any
        // other child is skipped.
        for (int i = 0; i < itemList.Count; i++) {
            ItemToMatch itemToMatch = itemList[i] as ItemToMatch;
            if (itemToMatch == null) {
                continue;
            }
            itemContainer.MoveChild(itemToMatch, i);
        }
    }

    private int[] GetRandomizedIds() {
        HashSet<int> ids = Utils.GetMapElementsIds(GameChooseScene.SharedInfo.gameMode.GetQuizElement(), GameChooseScene.SharedInfo.gameMode.GetRegionFlag(), false);
        int[] idsArray = new int[ids.Count];
        ids.CopyTo(idsArray);
        // The HashSet is copied into an array so RandomHelper can return the ids in a randomized
        // order.
        return RandomHelper.GetRandomizedIds(idsArray);
    }
    
    private void SetupVisibleShapes() {
        mainShape = shapeItems[mainShapeIndex];
        // Centers the main shape horizontally; for example, a 1080-wide screen and a 400-wide
        // shape give x = 340.
        mainShapePos.x = Utils.GetScreenWidth() / 2 - mainShape.RectSize.x / 2;
        mainShape.SetupVisibleShape(mainShapePos.x, mainShapePos.y, 1f);

        leftShape = shapeItems[GetNextIndex(mainShapeIndex, -1)];
        leftShape.SetupVisibleSmallShape(mainShape.CalculateSmallItemPositionX(-1), smallItemYPos);
        rightShape = shapeItems[GetNextIndex(mainShapeIndex, 1)];
        rightShape.SetupVisibleSmallShape(mainShape.CalculateSmallItemPositionX(1), smallItemYPos);
    }

    private void OnItemShapeClick(ItemShape button) {
        // Tapping a side shape brings it to the center, so the left shape triggers OnGoRight and
        // the right shape triggers OnGoLeft. Tapping the main shape only plays its sound once
        // uncovered.
        if (button == leftShape) {
            OnGoRight();
            return;
        }
        if (button == rightShape) {
            OnGoLeft();
            return;
        }
        if (button == mainShape) {
            button.PlaySoundIfUncovered();
        }
    }
    
    private void SwipeGestureDetected(Vector2 direction) {
        // A leftward swipe brings the right shape to the center; a swipe with x exactly 0 is
        // ignored.
        if (direction.x < 0) {
            OnGoLeft();
            return;
        }
        if (direction.x > 0) {
            OnGoRight();
        }
    }

    private void OnGoLeft() {
        MoveShapes(ref rightShape, ref leftShape, -1);
    }
    
    private void OnGoRight() {
        MoveShapes(ref leftShape, ref rightShape, 1);
    }

    /// <summary>
    /// Because the parameters are ref, the assignments write straight into the leftShape or
    /// rightShape field. Trace for OnGoRight with 5 shapes at index 1: the left shape becomes main,
    /// the right shape is hidden and replaced by the old main, the index becomes 0, and the new
    /// left shape is index 4. The three old shapes are disabled first and the three new ones
    /// enabled last, so the shape that drops out stays disabled.
    /// </summary>
    private void MoveShapes(ref ItemShape mainCandidate, ref ItemShape itemToHide, int direction) {
        EnableItems(false);
        if (tween != null) {
            // Any running move animation is stepped to its end, 0.2 seconds at a time, so shapes
            // reach their final spots before roles change.
            while (tween.CustomStep(0.2f)) {
            }
            tween = null;
        }
        
        ItemShape tmp = mainShape;
        mainShape = mainCandidate;
        itemToHide.Visible = false;
        itemToHide = tmp;
        mainShapeIndex = GetNextIndex(mainShapeIndex, -direction);
        mainCandidate = shapeItems[GetNextIndex(mainShapeIndex, -direction)];
        
        // The new side shape is placed beside the demoted shape, on the side opposite the
        // movement.
        mainCandidate.SetupVisibleSmallShape(itemToHide.CalculateSmallItemPositionX(-direction), smallItemYPos);
        RunShapeAnimations(itemToHide, mainCandidate, direction);
        EnableItems(true);
    }

    private void EnableItems(bool value) {
        leftShape.EnableItem(value);
        mainShape.EnableItem(value);
        rightShape.EnableItem(value);
    }

    private void RunShapeAnimations(ItemShape middle, ItemShape newShape, int direction) {
        // One parallel tween with an expo ease-out runs all three animations together. It is
        // stored so the next move can finish it.
        tween = CreateTween()
            .SetParallel()
            .SetTrans(Tween.TransitionType.Expo)
            .SetEase(Tween.EaseType.Out);

        middle.RunBigToSmallAnimation(tween, direction, smallItemYPos);
        mainShape.RunSmallToBigAnimation(tween, mainShapePos);
        newShape.RunShowSmallItemAnimation(tween);
        
        PlayAudio("move.mp3");
    }
    
    private int GetNextIndex(int index, int direction) {
        // Wraps by a single step only: with 5 shapes, index 4 + 1 gives 0 and index 0 - 1 gives 4.
        index += direction;
        if (index >= shapeItems.Count) {
            return 0;
        }
        if (index < 0) {
            return shapeItems.Count - 1;
        }
        return index;
    }
    
    private void OnGameFinished() {
        PlayAudio("game_ended.mp3");
        SaveGameScoreToSharedInfo();
        scrollContainer.Visible = scrollLeft.Visible = scrollRight.Visible = false;
        // Disconnecting the swipe stops the shapes from rotating once the game has ended.
        swipeDetector.Disconnect("SwipedSignal", this, nameof(SwipeGestureDetected));
        CreateTween().TweenCallback(this, nameof(HideGameElementAndShowSummaryPanel)).SetDelay(0.5f);
    }
    
    private void HideGameElementAndShowSummaryPanel() {
        mainShape.Visible = leftShape.Visible = rightShape.Visible = false;
        
        AdsManager.GetInstance(this).ShowFullScreenAd(0.92f);
        ShowSummaryPanel();
    }
        
    public override void _Input(InputEvent inputEvent) {
        base._Input(inputEvent);
        if (inputEvent is InputEventScreenTouch touch) {
            HandleTouchEvent(touch);
            return;
        }
        if(inputEvent is InputEventScreenDrag drag){
            HandleDragEvent(drag);
        }
    }
    
    private void HandleTouchEvent(InputEventScreenTouch touch) {
        if (touch.Pressed) {
            // A second finger cannot start a drag while one is already in progress.
            if (currentDragIndex >= 0) {
                return;
            }
            ItemToMatch itemToMatch = GetItemAtPosition(itemContainer, touch.Position) as ItemToMatch;
            if (itemToMatch == null) {
                return;
            }
            draggedItemToMatch = itemToMatch;
            draggedItemToMatch.SetInitialPosition();
            // The offset between the item and the finger is kept so the item does not jump to the
            // touch point while dragged.
            deltaPosition = draggedItemToMatch.RectPosition - touch.Position; 
            currentDragIndex = touch.Index;
        }
        else {
            // Only the release of the finger that started the drag counts.
            if (currentDragIndex != touch.Index) {
                return;
            }

            CheckShapeMatchForDraggedItem(touch.Position);
            
            // A release within 10 units of the start and inside the strip counts as a tap and
            // plays the item's sound. This runs after the match check.
            if ((draggedItemToMatch.RectPosition - draggedItemToMatch.GetInitialPosition()).Length() < 10) {
                if (scrollContainer.GetRect().HasPoint(touch.Position)) {
                    draggedItemToMatch.PlaySound();
                }
            }
            
            // The item always returns to its slot; a matched item is also hidden, so it is no
            // longer seen.
            draggedItemToMatch.RestoreInitialPosition();
            
            draggedItemToMatch = null;
            deltaPosition = Vector2.Zero;
            currentDragIndex = -1;
        }
    }
    
    private void CheckShapeMatchForDraggedItem(Vector2 touchPosition) {
        if (draggedItemToMatch == null) {
            return;
        }
        if (!mainShape.IsPointInside(touchPosition)) {
            return;
        }

        // A match needs the touch point inside the main shape and equal texture resource names.
        if (mainShape.GetResourceTextureName() == draggedItemToMatch.GetResourceTextureName()) {
            draggedItemToMatch.DisableItemDragging();
            draggedItemToMatch.Visible = false;
            mainShape.ShowItemTexture();
            shapesMatched++;
            gameScore.score++;
            // The last match finishes the game instead of playing the correct sound; with 5
            // shapes, that happens when shapesMatched reaches 5.
            if (shapesMatched < shapeItems.Count) {
                PlayAudio("correct.mp3");
            }
            else {
                OnGameFinished();
            }

            return;
        }
        
        PlayAudioLocalized("try_again.mp3");
        gameScore.errors++;
    }

    private void HandleDragEvent(InputEventScreenDrag drag) {
        if (drag.Index != currentDragIndex) {
            return;
        }
        if (draggedItemToMatch != null) {
            // The dragged item follows the finger, keeping the grab offset recorded on press.
            draggedItemToMatch.RectPosition = drag.Position + deltaPosition;
        }
    }
}
