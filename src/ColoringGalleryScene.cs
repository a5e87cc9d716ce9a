/*
 * Builds the coloring gallery: for each category of coloringDirs it fills the GridContainer named
 * after that category with one button per page. Each button is marked done if the page is coloured
 * correctly and locked if its category is not purchased. Thumbnails come from GalleryCache; a
 * missing one is rendered by adding the page to a viewport, waiting for a drawn frame, capturing
 * the image and caching it. Building runs deferred and async, and button presses and closing are
 * ignored until isGalleryCreated is set. Pressing a locked page opens the parental protection
 * panel, and passing it opens the parents menu.
 */
using Godot;
using System;
using System.Collections.Generic;

public class ColoringGalleryScene : GalleryScene
{
	private static readonly int columnsNo = 4;
	private static readonly Vector2 galleryButtonBaseSize = new Vector2(300.0f, 188.0f);

	/// <summary>
	/// Static, so the list is kept across reloads of this scene.
	/// </summary>
	private static List<string> nonGrantedBadges = new List<string>();

	private ScrollContainer scrollContainer;
	private ProtectionPanel protectionPanel;
	private bool isGalleryCreated;

	public override void _Ready()
	{
		base._Ready();
		scrollContainer = GetNode<ScrollContainer>("GuiLayer/ScrollContainer");
		isGalleryCreated = false;

		GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");

		protectionPanel = GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel");
		protectionPanel.Connect(nameof(ProtectionPanel.ParentProtectionPassedOkSignal), this, nameof(OpenMenuForParents));

		SetupBadges(this, nonGrantedBadges);

		// Deferred so the gallery starts building after _Ready has finished rather than inside it.
		CallDeferred("CreateGallery");
	}

	public void OpenMenuForParents()
	{
		OpenNewScene("ForParentsMenu.tscn");
	}

    private async void CreateGallery()
	{
		var iapManager = IapManager.GetInstance(this);
		// Counts categories in iteration order; it and the element index are what
		// SetCurrentElement receives.
		int subDirIndex = 0;
		// The size is worked out from the scroll container width for 4 columns, starting from the
		// 300x188 base size.
		Vector2 buttonSize = CalculateGalleryButtonSize(scrollContainer.RectSize.x, columnsNo, galleryButtonBaseSize);

		foreach (GallerySubDir subDir in ColoringGameScene.coloringDirs.GetSubDirs())
		{
			string subDirName = subDir.subDirectoryName;
			bool categoryPurchased = iapManager.IsColoringCategoryPurchased(subDirName);

			GridContainer container = scrollContainer.GetNode<GridContainer>("VBoxContainer/" + subDirName);
			container.Columns = columnsNo;

			for (int element = 0; element < subDir.elementPaths.Count; ++element)
			{
				string elementName = subDir.elements[element];

				if (GalleryCache.IsInCache(subDirName, elementName))
				{
					GalleryCacheInfo cachedImage = GalleryCache.GetFromCache(subDirName, elementName);
					GalleryButton cachedButton = CreateGalleryButtonFromImage(container, GalleryButtonType.Coloring, cachedImage.image, buttonSize, cachedImage.isDone);
					cachedButton.ShowLockedIcon(!categoryPurchased);
					// The bound array fixes this button's category index, element index and
					// purchase flag when it is connected; the flag does not change if a purchase
					// happens later.
					cachedButton.Connect("pressed", this, "OpenColoringGame", new Godot.Collections.Array { subDirIndex, element, categoryPurchased });
				}
				else
				{
					PackedScene coloringPageScene = GD.Load<PackedScene>(subDir.elementPaths[element]);
					var galleryPage = coloringPageScene.Instance() as ColoringPage;
					galleryPage.SetupPageAndLoadFromFile(subDirName, elementName);
					AddPageToViewPort(galleryPage);
					// Waits until the viewport has been drawn, so the captured visible rect holds
					// the rendered page.
					await ToSignal(VisualServer.Singleton, "frame_post_draw");

					bool coloredCorrectly = galleryPage.CheckIfPageIsColoredCorrectly();
					GalleryButton galleryButton = CreateGalleryButton(container, GalleryButtonType.Coloring, galleryPage.GetVisibleRect(), buttonSize, coloredCorrectly);
					galleryButton.ShowLockedIcon(!categoryPurchased);
					galleryButton.Connect("pressed", this, "OpenColoringGame", new Godot.Collections.Array { subDirIndex, element, categoryPurchased });

					// Cached so later visits build this button from the image without instancing
					// and rendering the page.
					GalleryCache.AddToCache(subDirName, elementName, galleryButton.GetGalleryImage(), coloredCorrectly);

					RemovePageFromViewPort(galleryPage);
				}
			}

			++subDirIndex;
		}

		isGalleryCreated = true;
	}

	/// <summary>
	/// Every press is ignored until the whole gallery has been built.
	/// </summary>
	private void OpenColoringGame(int subDir, int element, bool isPurchased)
	{
		if (isPurchased)
		{
			if (isGalleryCreated)
			{
				ColoringGameScene.coloringDirs.SetCurrentElement(subDir, element);
				OpenNewScene("coloringGame/ColoringGameScene.tscn");
			}
		}
		else if (isGalleryCreated)
		{
			protectionPanel.OpenPanel();
		}
	}

	public override void CloseScene()
	{
		// Back first closes an open protection panel, and leaving is blocked while the async build
		// is still running.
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
