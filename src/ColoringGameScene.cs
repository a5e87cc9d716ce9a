/*
 * Hosts one coloring page from a static gallery of world, animal and flag pages, plus a row of
 * pencils for choosing the paint color. _Ready wires the GUI buttons, then opens the gallery's
 * current element. Each switch follows the same order: save the current page's colors, step the
 * gallery past unpurchased categories, free the old page, instance and restore the new one, then
 * rebuild the pencils from that page's AvailableColors. Because the gallery is static, its cursor
 * survives closing and reopening the scene. Leaving the tree saves the colors once more.
 */
using Godot;
using System;
using System.Collections.Generic;

public class ColoringGameScene : BaseScene {
    /// <summary>
    /// Static and initialized once per type, so the current gallery position is shared by every
    /// instance of this scene.
    /// </summary>
    public static GalleryDir coloringDirs = CreateGallery();

    private CanvasLayer guiLayer;
    private ColoringPage coloringPage = null;
    private ColoredPencil selectedPencil;
    private Control pencilContainer;
    private TextureButton helpButton;
    private SpeakAnimButton speakerButton;

    public override void _Ready(){
        base._Ready();
        guiLayer = GetNode<CanvasLayer>("GuiLayer");

        pencilContainer = GetNode<Control>("GuiLayer/PencilPanel/PencilContainer");

        GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");
        helpButton = guiLayer.GetNode<TextureButton>("HelpButton");
        helpButton.Connect("pressed", this, "ShowHelp");
        speakerButton = guiLayer.GetNode<SpeakAnimButton>("SpeakerButton");
        speakerButton.Connect("pressed", this, "OnSpeakerButtonClicked");
        guiLayer.GetNode<TextureButton>("RefreshButton").Connect("pressed", this, "RefreshGame");
        guiLayer.GetNode<TextureButton>("NextButton").Connect("pressed", this, "OpenNextGame");
        guiLayer.GetNode<TextureButton>("PrevButton").Connect("pressed", this, "OpenPrevGame");

        // Must come after helpButton and speakerButton are fetched, because OpenNewGame sets their
        // visibility.
        OpenNewGame();
    }

    private static GalleryDir CreateGallery(){
        GalleryDir dir = new GalleryDir("coloringGame");
        dir.AddSubDir("world", new List<string>{"Europe", "NorthAmerica", "SouthAmerica", "Africa",
            "Asia", "Oceania", "Antarctica"});
        dir.AddSubDir("animals", new List<string>{"Ant", "Bird", "Cat", "Dino", "ElephantCol",
            "Monkey", "Panda", "Puppy", "Snail"});
        dir.AddSubDir("flags", new List<string>{"Germany", "Sweden", "Venezuela", "Greece", "Norway", "UnitedKingdom", "Jamaica", "Guyana",
            "AntiguaAndBarbuda", "SaintKittsAndNevis", "Brazil", "Tanzania", "DRCongo", "CentralAfricanRepublic", "Ethiopia", "SouthSudan",
            "India", "Mongolia", "Seychelles", "SouthAfrica", "ZimbabweCol", "PapuaNewGuinea", "Kiribati", "SolomonIslands"});
        return dir;
    }

    public override void _ExitTree(){
        base._ExitTree();
        // coloringPage was set by OpenNewGame in _Ready, so this saves whichever page was open
        // last.
        coloringPage.SaveColorsToFile();
    }

    /// <summary>
    /// Appends one pencil per page color and then the random pencil, after the nodes already in the
    /// container.
    /// </summary>
    private void SetupAvailableColors(){
        PackedScene scene = GD.Load<PackedScene>("res://classes/scenes/coloringGame/ColoredPencil.tscn");
        Control rightExpander = pencilContainer.GetNode<Control>("RightExpander");
        foreach (Color col in coloringPage.AvailableColors){
            ColoredPencil pencil = scene.Instance() as ColoredPencil;
            pencilContainer.AddChild(pencil);
            pencil.SetColor(col);
            pencil.Connect("ColoredPencilClickSignal", this, "OnColoredPencilClick");
        }

        PackedScene randomPencilScene = GD.Load<PackedScene>("res://classes/scenes/coloringGame/RandomColoredPencil.tscn");
        ColoredPencil randomPencil = randomPencilScene.Instance() as ColoredPencil;
        pencilContainer.AddChild(randomPencil);
        randomPencil.Connect("ColoredPencilClickSignal", this, "OnColoredPencilClick");

        // Moves RightExpander to the last child, behind the pencils just appended.
        rightExpander.Raise();

        // Index 1 lands on the first pencil only if exactly one node precedes the pencils; on a
        // page with no colors it lands on the random pencil instead.
        selectedPencil = pencilContainer.GetChild(1) as ColoredPencil;
        selectedPencil.SetSelection(true, true);
        coloringPage.SetActivePencil(selectedPencil);
    }

    private void ShowHelp() {
        coloringPage.ToggleHelpWindow();
    }

    private void OnSpeakerButtonClicked() {
        PlaceDefinition definition = coloringPage.GetPlaceDefinition();
        if (definition == null) {
            return;
        }
        // The path is the language code, a slash, then the file name, so each language has its own
        // sound folder; empty file names play nothing.
        string sound_file = definition.GetSoundFileName();
        if (sound_file != "") {
            String path = LanguageManager.GetCurrentLanguage().GetLanguageCode() + "/" + sound_file;
            speakerButton.StartSpeakAnimation(path);
        }
    }

    private void RefreshGame() {
        coloringPage.RefreshPage();
    }

    private void OpenNextGame() {
        // Saving before stepping stores the colors under the old page's id, not the next one's.
        coloringPage.SaveColorsToFile();
        coloringDirs.GotoNextElement();
        IapManager iap = IapManager.GetInstance(this);
        // Keeps stepping while the current subdirectory is not purchased, so locked categories are
        // skipped one element at a time.
        while (! iap.IsColoringCategoryPurchased(coloringDirs.GetCurrentSubDir())) {
            coloringDirs.GotoNextElement();
        }
        OpenNewGame();
    }

    private void OpenPrevGame() {
        // Mirrors OpenNextGame, stepping backwards.
        coloringPage.SaveColorsToFile();
        coloringDirs.GotoPrevElement();
        IapManager iap = IapManager.GetInstance(this);
        while (! iap.IsColoringCategoryPurchased(coloringDirs.GetCurrentSubDir())) {
            coloringDirs.GotoPrevElement();
        }
        OpenNewGame();
    }

    private void OpenNewGame() {
        if (coloringPage != null) {
            // QueueFree only schedules removal, so the old page stays in the tree until the end of
            // the frame.
            coloringPage.QueueFree();
        }
        PackedScene scene = GD.Load<PackedScene>(coloringDirs.GetCurrentElementResourcePath());
        coloringPage = scene.Instance() as ColoringPage;

        // remove from cache, because it contains also the colored image, which is outdated
        GalleryCache.RemoveFromCache(coloringDirs.GetCurrentSubDir(), coloringDirs.GetCurrentElement());
        GalleryElementId elementId = coloringDirs.GetCurrentElementId();
        // Runs before the page enters the tree; this works because instancing already creates its
        // child parts.
        coloringPage.SetupPageAndLoadFromFile(elementId.subDirName, elementId.elementName);

        guiLayer.AddChild(coloringPage);
        // Puts the page at child index 2 of the GUI layer, which fixes its draw order among the
        // other GUI nodes.
        guiLayer.MoveChild(coloringPage, 2);
        ClearPencilContainer();
        SetupAvailableColors();


        // Must follow AddChild, because the page fills helpWindow only in its own _Ready.
        helpButton.Visible = coloringPage.HasHelpWindow();
        speakerButton.Visible = coloringPage.GetPlaceDefinition() != null;
    }

    private void ClearPencilContainer() {
        foreach (object childObject in pencilContainer.GetChildren()) {
            if (childObject is ColoredPencil pencil) {
                // RemoveChild takes each pencil out immediately, so the GetChild(1) in
                // SetupAvailableColors never sees pencils still waiting to be freed.
                pencilContainer.RemoveChild(pencil);
                pencil.QueueFree();
            }
        }
    }

    /// <summary>
    /// Selects only the clicked pencil and deselects every other; the second SetSelection argument
    /// is false here but true for the default selection.
    /// </summary>
    private void OnColoredPencilClick(ColoredPencil clickedButton) {
        selectedPencil = clickedButton;
        coloringPage.SetActivePencil(selectedPencil);
        foreach (object childObject in pencilContainer.GetChildren()) {
            if (childObject is ColoredPencil pencil) {
                pencil.SetSelection(pencil == clickedButton, false);
            }
        }
    }
}
