/*
 * Runs one spot-the-difference puzzle. OpenNewGame loads the current element's scene from
 * DifferencesGameScene.differenceDirs into the zoom container, restores the already-found
 * DifferenceMark children from DifferencesGameStorage, and builds one progress icon per mark.
 * Clicks arrive through the zoom container's ClickSignal, reveal a hidden mark under the point and
 * advance the count, with a finish sound and a full-screen ad once every mark is found. ShowHint
 * points the hint animation at the first hidden mark, ResetGame hides all marks again, and
 * SaveDifferencesToFile stores the shown marks under elementId. OpenNewGame must run before the
 * other public methods, since they all walk differenceContainer.
 */
using System.Collections.Generic;
using Godot;

public class DifferencePage : Control
{
    private ZoomedContainer zoomedContainer;
    private HBoxContainer progressContainer;
    /// <summary>
    /// Key of this puzzle in storage, replaced in OpenNewGame, so a save goes to the element that
    /// was loaded rather than wherever differenceDirs points later.
    /// </summary>
    private GalleryElementId elementId = new GalleryElementId();

    private Control differenceContainer;
    private HintAnimation hintAnimation;

    /// <summary>
    /// Number of DifferenceMark children in the loaded scene, counted by PrepareMarks; also the
    /// number of progress icons.
    /// </summary>
    private int allDifferencesCount;
    /// <summary>
    /// Marks currently shown; the first this many progress icons are enabled.
    /// </summary>
    private int uncoveredDifferencesCount;

    public override void _Ready()
    {
        zoomedContainer = GetNode<ZoomedContainer>("ImagesClippingContainer/ZoomContainer");
        zoomedContainer.Connect(nameof(ZoomedContainer.ClickSignal), this, nameof(OnClickSignal));
        progressContainer = GetNode<HBoxContainer>("ProgressContainer");
        hintAnimation = zoomedContainer.GetNode<HintAnimation>("Hint");
    }

    private void SetupPageId(GalleryElementId id)
    {
        elementId = id;
    }

    public void OpenNewGame()
    {
        // The previous puzzle is freed at the end of the frame so only one difference scene stays
        // in the zoom container.
        if (differenceContainer != null)
        {
            differenceContainer.QueueFree();
        }

        Node differencesScene = GD.Load<PackedScene>(DifferencesGameScene.differenceDirs.GetCurrentElementResourcePath()).Instance();
        differenceContainer = differencesScene as Control;

        zoomedContainer.AddChild(differenceContainer);
        // The hint was in the container before the new scene was added, so it is moved back to the
        // last child to draw on top of the images.
        zoomedContainer.MoveChild(hintAnimation, zoomedContainer.GetChildCount() - 1);
        SetupPageId(DifferencesGameScene.differenceDirs.GetCurrentElementId());

        // Cleared before PrepareMarks because it increments both while walking the marks.
        allDifferencesCount = 0;
        uncoveredDifferencesCount = 0;
        // Order matters: PrepareProgress needs the final allDifferencesCount, and UpdateProgress
        // needs the icons PrepareProgress creates.
        PrepareMarks();
        PrepareProgress();
        UpdateProgress();
        hintAnimation.StopHintAnimationAndHide();
    }

    public void ResetGame()
    {
        uncoveredDifferencesCount = 0;
        foreach (var child in differenceContainer.GetChildren())
        {
            DifferenceMark mark = child as DifferenceMark;
            if (mark != null)
            {
                mark.HideMark();
            }
        }

        // Passing allDifferencesCount disables every icon, since there are exactly that many.
        // Storage is not touched here; it changes at the next save.
        UpdateGameProgress(allDifferencesCount, true);
    }

    public void ShowHint()
    {
        Vector2 firstHiddenMarkPosition = GetFirstHiddenMarkPosition();
        // Zero doubles as the answer for no hidden mark, so nothing starts once every mark is
        // found.
        if (!firstHiddenMarkPosition.Equals(Vector2.Zero))
        {
            hintAnimation.StartHintAnimation(firstHiddenMarkPosition);
        }
    }

    private Vector2 GetFirstHiddenMarkPosition()
    {
        foreach (var child in differenceContainer.GetChildren())
        {
            DifferenceMark mark = child as DifferenceMark;
            if (mark != null)
            {
                if (mark.IsHidden())
                {
                    // Centre of the mark in the difference scene's coordinates, e.g. position
                    // (100, 40) and size (60, 20) give (130, 50).
                    return mark.RectPosition + mark.RectSize * 0.5f;
                }
            }
        }

        return Vector2.Zero;
    }

    private void PrepareMarks()
    {
        Dictionary<int, bool> marksFromStorage = DifferencesGameStorage.GetSavedDifferences(elementId);
        foreach (var child in differenceContainer.GetChildren())
        {
            DifferenceMark mark = child as DifferenceMark;
            if (mark != null)
            {
                allDifferencesCount++;
                if (IsMarkUncovered(marksFromStorage, mark))
                {
                    mark.ShowMark();
                    uncoveredDifferencesCount++;
                }
                else
                {
                    mark.HideMark();
                }
            }
        }
    }

    /// <summary>
    /// A mark counts as found only with a saved true entry; no saved data, or no entry for its
    /// PartId, both mean hidden.
    /// </summary>
    private bool IsMarkUncovered(Dictionary<int, bool> savedDifferences, DifferenceMark mark)
    {
        if (savedDifferences == null)
        {
            return false;
        }

        if (!savedDifferences.ContainsKey(mark.PartId))
        {
            return false;
        }

        return savedDifferences[mark.PartId];
    }

    private void PrepareProgress()
    {
        Utils.RemoveAllChildren(progressContainer);

        PackedScene progressOkImage = GD.Load<PackedScene>("res://classes/scenes/differences/DifferenceProgress.tscn");

        for (int i = 0; i < allDifferencesCount; i++)
        {
            TextureButton okImage = progressOkImage.Instance() as TextureButton;
            progressContainer.AddChild(okImage);
            // Icons start disabled; UpdateProgress enables them as marks are found.
            okImage.Disabled = true;
        }
    }

    public void SaveDifferencesToFile()
    {
        // Only shown marks are written, each as true, so a page after ResetGame is saved as an
        // empty set.
        Dictionary<int, bool> differenceMarks = new Dictionary<int, bool>();
        foreach (var child in differenceContainer.GetChildren())
        {
            DifferenceMark mark = child as DifferenceMark;
            if (mark == null || mark.IsHidden())
            {
                continue;
            }

            differenceMarks.Add(mark.PartId, true);
        }

        DifferencesGameStorage.SaveDifferences(elementId, differenceMarks);
    }

    private void OnGameFinished()
    {
        GlobalAudioPlayer.GetPlayer(this).PlayAudio("game_ended.mp3");
        AdsManager.GetInstance(this).ShowFullScreenAd(0.92f);
    }

    public void OnClickSignal(Vector2 clickPosition)
    {
        DifferenceMark differenceMark = FindElementAtPosition(clickPosition);
        // A click outside every mark, or on a mark already shown, changes nothing, so no mark is
        // counted twice.
        if (differenceMark == null || !differenceMark.IsHidden())
        {
            return;
        }

        differenceMark.ShowMark();
        uncoveredDifferencesCount++;
        UpdateProgress();

        // On the last mark the finish sound and ad replace the usual correct sound.
        if (uncoveredDifferencesCount >= allDifferencesCount)
        {
            OnGameFinished();
        }
        else
        {
            GlobalAudioPlayer.GetPlayer(this).PlayAudio("correct.mp3");
        }
    }

    private DifferenceMark FindElementAtPosition(Vector2 clickPosition)
    {
        // The first mark in child order that contains the point wins, so overlapping marks resolve
        // to the earlier child.
        foreach (Node child in differenceContainer.GetChildren())
        {
            DifferenceMark markControl = child as DifferenceMark;
            if (markControl != null)
            {
                if (markControl.IsPointInside(clickPosition, zoomedContainer.RectScale))
                {
                    return markControl;
                }
            }
        }

        return null;
    }

    private void UpdateProgress()
    {
        UpdateGameProgress(uncoveredDifferencesCount, false);
    }

    /// <summary>
    /// Sets the first count icons to the given state and leaves the rest alone, e.g. with 5 icons
    /// and count 2, icons 0 and 1 change and icons 2 to 4 keep theirs.
    /// </summary>
    private void UpdateGameProgress(int count, bool isDisabled)
    {
        for (int i = 0; i < count; i++)
        {
            progressContainer.GetChild<TextureButton>(i).Disabled = isDisabled;
        }
    }
}
