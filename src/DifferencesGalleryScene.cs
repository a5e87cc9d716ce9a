/*
 * Builds the picture-choice screen for the difference game: one grid per category of
 * DifferencesGameScene.differenceDirs and one button per puzzle. Each button shows the puzzle's
 * left image, a done icon when storage holds every mark of that puzzle as found, and a lock when
 * the category is not purchased. CreateGallery is deferred out of _Ready, and isGalleryCreated
 * blocks both opening a puzzle and leaving the scene until it has finished. Pressing a locked
 * button opens the protection panel, and passing the panel opens the parents' menu. Pressing an
 * unlocked button selects that element and switches to the game scene.
 */
using System.Collections.Generic;
using Godot;

public class DifferencesGalleryScene : BaseScene
{
    private static readonly int columnsNo = 4;
    private static readonly Vector2 galleryButtonBaseSize = new Vector2(300, 220);
    private ScrollContainer scrollContainer;
    private ProtectionPanel protectionPanel;
    private bool isGalleryCreated;
    private static List<string> nonGrantedBadges = new List<string>();

    public override void _Ready()
    {
        base._Ready();
        isGalleryCreated = false;

        GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, nameof(CloseScene));
        scrollContainer = GetNode<ScrollContainer>("GuiLayer/ScrollContainer");
        protectionPanel = GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel");
        protectionPanel.Connect(nameof(ProtectionPanel.ParentProtectionPassedOkSignal), this, nameof(OpenMenuForParents));
        
        GalleryScene.SetupBadges(this, nonGrantedBadges);
        // Deferred so the gallery is built after _Ready returns; until then isGalleryCreated stays
        // false.
        CallDeferred(nameof(CreateGallery));
    }

    public void OpenMenuForParents()
    {
        OpenNewScene("ForParentsMenu.tscn");
    }

    private void CreateGallery()
    {
        IapManager iapManager = IapManager.GetInstance(this);
        int i = 0;
        // Button size is derived from the scroll container's width, the column count and the base
        // size.
        Vector2 galleryButtonSize = GalleryScene.CalculateGalleryButtonSize(scrollContainer.RectSize.x, columnsNo, galleryButtonBaseSize);
        foreach (GallerySubDir subDir in DifferencesGameScene.differenceDirs.GetSubDirs())
        {
            string subDirName = subDir.subDirectoryName;
            bool isPurchased = iapManager.IsDifferencesCategoryPurchased(subDirName);
            // Each category needs a GridContainer named exactly like its subdirectory under
            // VBoxContainer.
            GridContainer gridContainer = scrollContainer.GetNode<GridContainer>($"VBoxContainer/{subDirName}");
            gridContainer.Columns = columnsNo;
            for (int j = 0; j < subDir.elementPaths.Count; j++)
            {
                var elementName = subDir.elements[j];
                // The puzzle scene is instanced only to read its DifferenceMark children and is
                // freed right after.
                Control differenceContainer = GD.Load<PackedScene>(subDir.elementPaths[j]).Instance() as Control;
                bool showDoneIcon = CheckIfAllDifferencesAreUncoverInStorage(subDirName, elementName, differenceContainer);
                differenceContainer.QueueFree();
                var textureButton = CreateGalleryButtonFromImage(gridContainer, elementName, galleryButtonSize, showDoneIcon);
                textureButton.ShowLockedIcon(!isPurchased);
                // i and j are bound as the category and element indices; isPurchased is bound with
                // the value it had when the gallery was built.
                textureButton.Connect("pressed", this, nameof(OpenDifferencesGame), new Godot.Collections.Array {i, j, isPurchased});
            }

            i++;
        }

        isGalleryCreated = true;
    }

    /// <summary>
    /// Returns true only when saved data exists and every DifferenceMark has a true entry; a
    /// missing or false entry stops early with false. A scene with no marks but some saved data
    /// counts as done.
    /// </summary>
    public static bool CheckIfAllDifferencesAreUncoverInStorage(string subDirName, string elementName, Control differenceContainer)
    {
        Dictionary<int, bool> savedData = DifferencesGameStorage.GetSavedDifferences(new GalleryElementId() { subDirName = subDirName, elementName = elementName });
        if (savedData == null)
        {
            return false;
        }

        foreach (Node child in differenceContainer.GetChildren())
        {
            DifferenceMark markControl = child as DifferenceMark;
            if (markControl != null)
            {
                if (!savedData.ContainsKey(markControl.PartId))
                {
                    return false;
                }

                if (!savedData[markControl.PartId])
                {
                    return false;
                }
            }
        }

        return true;
    }

    private GalleryButton CreateGalleryButtonFromImage(GridContainer container, string elementName, Vector2 buttonSize, bool showDoneIcon)
    {
        Texture mainImage = GD.Load<Texture>("res://resources/differences/" + elementName.ToLower() + "/left.png");
        var button = GD.Load<PackedScene>("res://classes/scenes/gameChoose/DifferencesGalleryButton.tscn").Instance() as GalleryButton;
        button.RectSize = button.RectMinSize = buttonSize;
        button.SetGalleryImage(mainImage);
        button.ShowDoneIcon(showDoneIcon);
        container.AddChild(button);
        return button;
    }

    private void OpenDifferencesGame(int subDir, int element, bool isPurchased)
    {
        // An unpurchased button opens the protection panel; a purchased one does nothing until the
        // gallery is fully built.
        if (isPurchased)
        {
            if (isGalleryCreated)
            {
                DifferencesGameScene.differenceDirs.SetCurrentElement(subDir, element);
                OpenNewScene("differences/DifferencesGameScene.tscn");
            }
        }
        else
        {
            protectionPanel.OpenPanel();
        }
    }

    public override void CloseScene()
    {
        // Exit first closes an open protection panel; only a later press, with the gallery built,
        // leaves the scene.
        if (protectionPanel.Visible)
        {
            protectionPanel.Visible = false;
        }
        else if (isGalleryCreated)
        {
            base.CloseScene();
        }
    }
}
