/*
 * One coloring picture whose direct children are colorable parts and, optionally, a help window. A
 * tap released over a part paints it with the active pencil's color. Each correct stroke rechecks
 * the page, and on success plays a sound once, plus an ad on strict pages. Colors are stored
 * through ColoringGameStorage under the element id set in SetupPageAndLoadFromFile, so that call
 * must come before any save. A touch that starts on the visible help window drags the window
 * instead of painting.
 */
using System;
using System.Collections.Generic;
using Godot;

public class ColoringPage : Control {

    [Export] private CountryId countryId = CountryId.Unspecified;
    [Export] private AnimalId animalId = AnimalId.Unspecified;
    [Export] private QuizElementEnum qeDefinition;
    [Export] public bool canBeColoredFreely = false;
    [Export]
    public Godot.Collections.Array<Color> AvailableColors;

    private ColoringHelpWindow helpWindow;

    private GalleryElementId elementId = new GalleryElementId();
    /// <summary>
    /// Index of the one finger being tracked, with -1 for none; other fingers are ignored while it
    /// is down.
    /// </summary>
    private int currentDragIndex = -1;
    private Vector2 deltaPosition;
    private bool canDragHelpWindow = false;
    /// <summary>
    /// Latch that stops OnGameFinished from repeating until a wrong stroke or a refresh clears it.
    /// </summary>
    private bool wasColoredCorrectly = false;
    /// <summary>
    /// Zero size means not yet computed; see GetVisibleRect.
    /// </summary>
    private Rect2 visibleRect = new Rect2(0, 0, 0, 0);

    private ColoredPencil activePencil;

    public override void _Ready()
    {
        if (HasNode("HelpWindow")) {
            helpWindow = GetNode<ColoringHelpWindow>("HelpWindow");
        }
    }

    public bool HasHelpWindow() {
        return helpWindow != null;
    }

    public bool WasColoredCorrectly() {
        return wasColoredCorrectly;
    }

    public void SetupPageAndLoadFromFile(String subDirName, String elementName) {
        elementId.subDirName = subDirName;
        elementId.elementName = elementName;
        if (ColoringGameStorage.HasColorsForElement(elementId)) {
            Dictionary<int, int> colors = ColoringGameStorage.GetSavedColors(elementId);
            SetColorsForParts(colors);
            // Evaluating here stops a page that is restored already complete from replaying the
            // reward on its next correct stroke.
            wasColoredCorrectly = CheckIfPageIsColoredCorrectly();
        }
    }

    public PlaceDefinition GetPlaceDefinition() {
        // Flags and countries both use the country definitions indexed by countryId; any other
        // kind returns null, and the host then hides the speaker button.
        if (qeDefinition == QuizElementEnum.country || qeDefinition == QuizElementEnum.flag) {
            return DefinitionManager.GetCountryDefinition((int)countryId);
        }
        if (qeDefinition == QuizElementEnum.animal) {
            return DefinitionManager.GetAnimalDefinition((int)animalId);
        }
        return null;
    }

    public void RefreshPage() {
        foreach (object childObject in GetChildren()) {
            if (childObject is ColoringPart part) {
                // White counts as uncolored, which matches SaveColorsToFile skipping white parts.
                part.Modulate = Colors.White;
            }
        }
        wasColoredCorrectly = false;
    }

    public Rect2 GetVisibleRect() {
        // Computed lazily; a result with zero size is recomputed on every call.
        if (visibleRect.Size == Vector2.Zero) {
            CalculateVisibleRect();
        }
        return visibleRect;
    }

    private void CalculateVisibleRect() {
        // Builds the bounding box of item RectPositions and sizes, e.g. items spanning x 100..300
        // and 250..400 give x 100 and width 300.
        float minX = 2000, minY = 2000, maxX = 0, maxY = 0;
        foreach (object childObject in GetChildren()) {
            if (childObject is IGameItem item && item is Control control) {
                minX = Mathf.Min(minX, control.RectPosition.x);
                minY = Mathf.Min(minY, control.RectPosition.y);
                maxX = Mathf.Max(maxX, control.RectPosition.x + control.RectSize.x);
                maxY = Mathf.Max(maxY, control.RectPosition.y + control.RectSize.y);
            }
        }
        visibleRect = new Rect2(minX, minY, maxX - minX, maxY - minY);
    }

    public void SetColorsForParts(Dictionary<int, int> colors) {
        foreach (int id in colors.Keys) {
            IColoringPart part = GetColorPart(id);
            if (part != null) {
                part.SetColor(colors[id]);
            }
        }
    }

    public void SaveColorsToFile() {
        Dictionary<int, int> colors = new Dictionary<int, int>();
        foreach (object childObject in GetChildren()) {
            // White parts are left out, so an all-white page saves an empty map, which is not
            // cached on the next load.
            if (childObject is IColoringPart part && part.GetColor() != Colors.White.ToRgba32()) {
                colors.Add(part.GetPartId(), part.GetColor());
            }
        }
        ColoringGameStorage.SaveColors(elementId, colors);
    }

    private IColoringPart GetColorPart(int id) {
        foreach (object childObject in GetChildren()) {
            if (childObject is IColoringPart part && part.GetPartId() == id) {
                return part;
            }
        }
        return null;
    }

    public void ToggleHelpWindow() {
        if (helpWindow != null) {
            helpWindow.Visible = ! helpWindow.Visible;
        }
    }

    public void SetActivePencil(ColoredPencil pencil) {
        activePencil = pencil;
    }

    private bool IsPointInsideHelpWindow(Vector2 point) {
        if (helpWindow == null || ! helpWindow.Visible) {
            return false;
        }
        return helpWindow.IsPointInside(point);
    }

    public override void _UnhandledInput(InputEvent inputEvent) {
        base._UnhandledInput(inputEvent);
        if (inputEvent is InputEventScreenTouch touch) {
            HandleTouchEvent(touch);
        } else if (inputEvent is InputEventScreenDrag drag) {
            HandleDragEvent(drag);
        }
    }

    public bool CheckIfPageIsColoredCorrectly() {
        // Freely colored pages pass when more than 78% of their parts are correct; all other pages
        // need every part correct.
        if (canBeColoredFreely) {
            return CheckIfMostPageIsColoredCorrectly();
        }
        return CheckIfWholePageIsColoredCorrectly();
    }

    private bool CheckIfWholePageIsColoredCorrectly() {
        foreach (object childObject in GetChildren()) {
            if (childObject is ColoringPart part && ! part.IsColoredCorrectly()) {
                return false;
            }
        }
        return true;
    }

    private bool CheckIfMostPageIsColoredCorrectly() {
        float total = 0;
        float colored_correctly = 0;
        foreach (object childObject in GetChildren()) {
            if (childObject is ColoringPart part) {
                total++;
                if (part.IsColoredCorrectly()) {
                    colored_correctly++;
                }
            }
        }
        // E.g. 7 of 9 gives 0.777…, which fails, while 8 of 9 passes; with no parts, 0/0 is NaN
        // and the comparison is false.
        return (colored_correctly / total) > 0.78f;
    }
        
    private void OnGameFinished() {
        wasColoredCorrectly = true;
        GlobalAudioPlayer.GetPlayer(this).PlayAudio("correct.mp3");
        if (! canBeColoredFreely){
            AdsManager.GetInstance(this).ShowFullScreenAd(0.92f);
        }
    }

    private void HandleClick(Vector2 position) {
        if (Utils.GetItemAtPosition(this, position) is ColoringPart part) {
            // Only ColoringPart hits are painted; the page is passed in so a random pencil can
            // pick from its AvailableColors.
            part.Modulate = activePencil.GetColor(this);
            if (part.IsColoredCorrectly()) {
                // A correct stroke may complete the page, and the latch keeps the reward from
                // firing again.
                if (! wasColoredCorrectly && CheckIfPageIsColoredCorrectly()) {
                    OnGameFinished();
                }
            } else {
                // Any wrong stroke re-arms the completion check.
                wasColoredCorrectly = false;
            }
        }
    }

    /// <summary>
    /// A press starts tracking one finger and, over the visible help window, enables dragging it. A
    /// release by that same finger paints, unless it ends over the help window.
    /// </summary>
    private void HandleTouchEvent(InputEventScreenTouch touch) {
        if (touch.Pressed) {
            if (currentDragIndex >= 0) {
                return;
            }
            if (IsPointInsideHelpWindow(touch.Position)) {
                canDragHelpWindow = true;
                // Keeping the offset from the finger to the window corner stops the window from
                // jumping under the finger while it is dragged.
                deltaPosition = helpWindow.RectPosition - touch.Position;
            }
            currentDragIndex = touch.Index;
        } else {
            if (currentDragIndex != touch.Index) {
                return;
            }
            if (! IsPointInsideHelpWindow(touch.Position)) {
                HandleClick(touch.Position);
            } else {
                deltaPosition = Vector2.Zero;
            }
            canDragHelpWindow = false;
            currentDragIndex = -1;
        }
    }

    private void HandleDragEvent(InputEventScreenDrag drag) {
        if (drag.Index != currentDragIndex) {
            return;
        }
        if (canDragHelpWindow) {
            helpWindow.RectPosition = drag.Position + deltaPosition;
        }
    }
}
