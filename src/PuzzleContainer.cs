/*
 * Holds one puzzle page. Its PuzzleRect children are the pieces, and qeDefinition together with
 * the exported ids selects the place definition. ShufflePuzzle scatters pieces to random spots.
 * Pieces saved as matched in PuzzleGameStorage are instead sent back to their initial position and
 * locked. SavePuzzlesToFile writes the pieces that can no longer be dragged back under the page
 * id, so SetupPageId must be called before any storage call. The two completion checks read either
 * storage or the live drag state of the pieces.
 */
using Godot;
using System.Collections.Generic;

public class PuzzleContainer : Control
{
    [Export]
    public PuzzlePlacement puzzlePlacement;

    [Export]
    private CountryId countryId = CountryId.Unspecified;

    [Export]
    private AnimalId animalId = AnimalId.Unspecified;

    [Export]
    private FamousPlaceId placeId = FamousPlaceId.Unspecified;

    [Export]
    private FoodId foodId = FoodId.Unspecified;

    [Export]
    private QuizElementEnum qeDefinition;

    /// <summary>
    /// Storage key for this page; SetupPageId copies the fields into it rather than keeping the
    /// caller's object.
    /// </summary>
    private GalleryElementId elementId = new GalleryElementId();
    private Vector2 itemPosition;

    /// <summary>
    /// A zero size means the rectangle has not been computed yet; GetVisibleRect fills it from the
    /// Outline node on first use and caches it.
    /// </summary>
    private Rect2 visibleRect = new Rect2(0, 0, 0, 0);
    private float marginPercent = 0.2f;

    public override void _Ready()
    {
    }

    public void SetupPageId(GalleryElementId id)
    {
        elementId.subDirName = id.subDirName;
        elementId.elementName = id.elementName;
    }

    public void SetupPageId(string subDirName, string elementName)
    {
        elementId.subDirName = subDirName;
        elementId.elementName = elementName;
    }

    public PlaceDefinition GetPlaceDefinition()
    {
        // Country and flag both use countryId; any other element kind returns null.
        if (qeDefinition == QuizElementEnum.country || qeDefinition == QuizElementEnum.flag)
        {
            return DefinitionManager.GetCountryDefinition((int)countryId);
        }
        if (qeDefinition == QuizElementEnum.animal)
        {
            return DefinitionManager.GetAnimalDefinition((int)animalId);
        }
        if (qeDefinition == QuizElementEnum.famousPlace)
        {
            return DefinitionManager.GetFamousPlaceDefinition((int)placeId);
        }
        if (qeDefinition == QuizElementEnum.food)
        {
            return DefinitionManager.GetFoodDefinition((int)foodId);
        }
        return null;
    }

    public void ShufflePuzzle(bool saveInitialPosition, PuzzlePlacement puzzlePlacement)
    {
        int i = 0;
        // itemCount is one less than the child count. With 9 children there are 8 slots, and on a
        // 1000-wide screen itemSize is 800/9 ≈ 88.9 and startX is 100 + 88.9 ≈ 188.9.
        int itemCount = GetChildCount() - 1;
        // Slot numbers indexed by piece order; items[i] gives piece i its slot.
        int[] items = RandomHelper.GetUniqueRandomIds(itemCount, itemCount);
        float itemSize = Utils.GetScreenWidth() * (1 - marginPercent) / (itemCount + 1);
        float startX = Utils.GetScreenWidth() * marginPercent * 0.5f + itemSize;

        // Null when nothing is saved for this page; IsPuzzleMatched treats null as unmatched.
        Dictionary<int, bool> pzList = PuzzleGameStorage.HasPuzzlesForPage(elementId) ? PuzzleGameStorage.GetSavedPuzzles(elementId) : null;

        foreach (object child in GetChildren())
        {
            PuzzleRect puzzleRect = child as PuzzleRect;
            if (puzzleRect == null)
            {
                continue;
            }

            // With saveInitialPosition, each piece first records its current spot. Saved-matched
            // pieces then snap back and lock, while the others animate away. Without it, every
            // piece jumps to a random spot and is unlocked, and storage is ignored.
            if (saveInitialPosition)
            {
                puzzleRect.SaveInitialPosition();
                if (IsPuzzleMatched(pzList, puzzleRect))
                {
                    puzzleRect.SetInitialPositionAndLock();
                }
                else
                {
                    puzzleRect.MoveWithAnimation(GetRandomPosition(items[i], itemSize, startX, puzzlePlacement));
                }
            }
            else
            {
                puzzleRect.SetPositionAndUnlock(GetRandomPosition(items[i], itemSize, startX, puzzlePlacement));
            }
            // i counts only pieces, so skipped children do not use up a slot.
            i++;
        }

        if (saveInitialPosition)
        {
            MoveNotMatchedPuzzlesOnTop();
        }
    }

    private void MoveNotMatchedPuzzlesOnTop()
    {
        // Each piece that can no longer be dragged moves to child index 1. Later children draw on
        // top, so the draggable pieces end up above the placed ones.
        for (int i = 0; i < GetChildCount(); i++)
        {
            if (GetChild(i) is PuzzleRect pr && !pr.CanBeDragged())
            {
                MoveChild(pr, 1);
            }
        }
    }

    private bool IsPuzzleMatched(Dictionary<int, bool> savedPuzzles, PuzzleRect puzzleRect)
    {
        if (savedPuzzles == null)
        {
            return false;
        }
        // A piece missing from the saved dictionary counts as unmatched; a present piece uses its
        // stored flag.
        if (!savedPuzzles.ContainsKey(puzzleRect.PartId))
        {
            return false;
        }
        return savedPuzzles[puzzleRect.PartId];
    }

    private Vector2 GetRandomPosition(int itemNo, float itemSize, float startX, PuzzlePlacement puzzlePlacement)
    {
        // Bottom layout: x = startX + itemNo * itemSize with ±25 jitter, and y is 75% of screen
        // height ±50. With the numbers above, slot 2 gets x ≈ 188.9 + 177.8 = 366.7 before jitter.
        if (puzzlePlacement == PuzzlePlacement.PlacePuzzleBottom)
        {
            itemPosition.x = startX + itemNo * itemSize + RandomHelper.RandomFloat(-25, 25);
            itemPosition.y = Utils.GetScreenHeight() * 0.75f + RandomHelper.RandomFloat(-50, 50);
        }
        else if (puzzlePlacement == PuzzlePlacement.PlacePuzzleLeftAndRight)
        {
            // Left and right layout: even slots go near 20% of the width and odd slots near 80%,
            // jittered by up to itemSize. y falls between 25% of the height and 95% minus
            // itemSize. Any other placement returns the last itemPosition unchanged.
            float puzzleScreenPosition = itemNo % 2 == 0 ? 0.2f : 0.8f;
            itemPosition.x = Utils.GetScreenWidth() * puzzleScreenPosition + RandomHelper.RandomFloat(-itemSize, itemSize);
            itemPosition.y = RandomHelper.RandomFloat(Utils.GetScreenHeight() * 0.25f, Utils.GetScreenHeight() * 0.95f - itemSize);
        }
        return itemPosition;
    }

    public bool CheckIfAllPuzzesAreMatchedInStorage()
    {
        // Without saved data the page counts as incomplete; with it, every piece must be stored as
        // matched.
        if (!PuzzleGameStorage.HasPuzzlesForPage(elementId))
        {
            return false;
        }

        var puzzleDictionary = PuzzleGameStorage.GetSavedPuzzles(elementId);

        foreach (object child in GetChildren())
        {
            PuzzleRect puzzleRect = child as PuzzleRect;
            if (puzzleRect != null)
            {
                if (!IsPuzzleMatched(puzzleDictionary, puzzleRect))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool CheckIfAllPuzzesAreMatchedInCurrentGame()
    {
        foreach (object child in GetChildren())
        {
            PuzzleRect puzzleRect = child as PuzzleRect;
            if (puzzleRect != null)
            {
                // Any piece that can still be dragged means the current game is not finished.
                if (puzzleRect.CanBeDragged())
                {
                    return false;
                }
            }
        }
        return true;
    }

    public void SavePuzzlesToFile()
    {
        // Only locked pieces are written, each as true; unlocked pieces are left out, and
        // IsPuzzleMatched reads a missing piece as false. Add throws if two pieces share a PartId.
        Dictionary<int, bool> puzzleDictionary = new Dictionary<int, bool>();

        foreach (object child in GetChildren())
        {
            PuzzleRect pr = child as PuzzleRect;
            if (pr != null && !pr.CanBeDragged())
            {
                puzzleDictionary.Add(pr.PartId, true);
            }
        }

        PuzzleGameStorage.SavePuzzles(elementId, puzzleDictionary);
    }

    public Rect2 GetVisibleRect()
    {
        if (visibleRect.Size == Vector2.Zero)
        {
            TextureRect tr = GetNode<TextureRect>("Outline");
            visibleRect = new Rect2(tr.RectPosition, tr.RectSize);
        }

        return visibleRect;
    }
}
