/*
 * Hosts the difference puzzle screen: it wires the exit, next, previous, hint and refresh buttons
 * to the DifferencePage and opens the element currently selected in differenceDirs. The static
 * differenceDirs catalogue is shared with the gallery, which selects an element before this scene
 * opens. Next and previous save the current page, step through the catalogue while skipping
 * categories that are not purchased, then reload the page. Progress is also saved when the scene
 * leaves the tree.
 */
using System.Collections.Generic;
using Godot;

public class DifferencesGameScene : BaseScene
{
    /// <summary>
    /// Built once, when the type is first used, and kept for the rest of the run, so the selected
    /// element survives scene changes.
    /// </summary>
    public static GalleryDir differenceDirs = CreateGallery();

    private CanvasLayer guiLayer;
    private DifferencePage differencePage;

    public override void _Ready()
    {
        base._Ready();

        guiLayer = GetNode<CanvasLayer>("GuiLayer");
        guiLayer.GetNode<TextureButton>("ExitButton").Connect("pressed", this, nameof(CloseScene));
        guiLayer.GetNode<TextureButton>("NextButton").Connect("pressed", this, nameof(OpenNextGame));
        guiLayer.GetNode<TextureButton>("PrevButton").Connect("pressed", this, nameof(OpenPrevGame));
        guiLayer.GetNode<TextureButton>("HintButton").Connect("pressed", this, nameof(ShowHint));
        guiLayer.GetNode<TextureButton>("RefreshButton").Connect("pressed", this, nameof(ResetGame));

        differencePage = guiLayer.GetNode<DifferencePage>("DifferencePage");

        OpenNewGame();
    }

    private static GalleryDir CreateGallery()
    {
        // Two categories, "animals" with 15 puzzles and "countries" with 16. Category names must
        // match the gallery's grid node names, and element names are used, lowercased, in the
        // gallery thumbnail path.
        GalleryDir dir = new GalleryDir("differences");

        dir.AddSubDir("animals",
            new List<string> {"Beaver", "Camel", "Cheetah", "Eagle", "Fox", "Giraffe", "Koala", "Lama", "Lion", "Moose", "PolarBear", "Sheep", "Tucan", "Walrus", "Wolf",}
        );
        dir.AddSubDir("countries",
            new List<string>
            {
                "Cuba",
                "EasternIsland",
                "Fuji",
                "KualaLumpur",
                "London",
                "NewYork",
                "Norway",
                "Paris",
                "Rio",
                "Rome",
                "SanFrancisco",
                "Shanghai",
                "Stonehenge",
                "Sydney",
                "TajMahal",
                "Thailand",
            }
        );
        return dir;
    }

    public override void _ExitTree()
    {
        base._ExitTree();
        // Saves on leaving, including through the exit button, so found marks persist.
        differencePage.SaveDifferencesToFile();
    }

    private void OpenNewGame()
    {
        differencePage.OpenNewGame();
    }

    private void OpenNextGame()
    {
        // Saving first keeps the found marks under the element being left, since the page still
        // holds its id.
        differencePage.SaveDifferencesToFile();
        differenceDirs.GotoNextElement();

        IapManager iapManager = IapManager.GetInstance(this);
        // Keeps stepping until the current element lies in a purchased category.
        while (!iapManager.IsDifferencesCategoryPurchased(differenceDirs.GetCurrentSubDir()))
        {
            differenceDirs.GotoNextElement();
        }
        OpenNewGame();
    }

    private void OpenPrevGame()
    {
        differencePage.SaveDifferencesToFile();
        differenceDirs.GotoPrevElement();

        IapManager iapManager = IapManager.GetInstance(this);
        while (!iapManager.IsDifferencesCategoryPurchased(differenceDirs.GetCurrentSubDir()))
        {
            differenceDirs.GotoPrevElement();
        }
        OpenNewGame();
    }

    private void ShowHint()
    {
        differencePage.ShowHint();
    }

    private void ResetGame()
    {
        differencePage.ResetGame();
    }
}
