/*
 * Builds the puzzle gallery: one grid of thumbnail buttons for each category, in the catalogue
 * order held by PuzzleGameScene.puzzleDirs. A thumbnail found in GalleryCache is reused. Otherwise
 * the puzzle page is put into the viewport, and after one drawn frame it is captured into a
 * button, cached, and removed. CreateGallery is deferred and async, and isGalleryCreated stays
 * false until every button exists. Until then, opening a puzzle and leaving the scene are both
 * ignored. Pressing a locked category opens the parent protection panel, and passing that check
 * opens the parents' menu.
 */
using Godot;
using System.Collections.Generic;

public class PuzzleGalleryScene : GalleryScene
{
	private static readonly int columnsNo = 4;
	private static readonly Vector2 galleryPuzzleButtonBaseSize = new Vector2(272f, 287f);
	private static List<string> nonGrantedBadges = new List<string>();

	private ScrollContainer scrollContainer;
	private ProtectionPanel protectionPanel;

	private bool isGalleryCreated = false;

	public override void _Ready() {
		base._Ready();

		isGalleryCreated = false;
		GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");
		scrollContainer = GetNode<ScrollContainer>("GuiLayer/ScrollContainer");
		protectionPanel = GetNode<ProtectionPanel>("GuiLayer/ProtectionPanel");
		protectionPanel.Connect("ParentProtectionPassedOkSignal", this, "OpenMenuForParents");

		SetupBadges(this, nonGrantedBadges);
		// Runs on a later idle step after _Ready returns, and keeps going across frames because of
		// its awaits.
		CallDeferred("CreateGallery");
	}

	public void OpenMenuForParents() {
		OpenNewScene("ForParentsMenu.tscn");
	}

	private async void CreateGallery() {
		// Counts categories in iteration order; this is the index OpenPuzzleGame hands to
		// SetCurrentElement.
		int subDirIndex = 0;
		// The button size is worked out from the scroll container's current width and the four
		// columns.
		Vector2 buttonSize = CalculateGalleryButtonSize(scrollContainer.RectSize.x, columnsNo, galleryPuzzleButtonBaseSize);

		foreach(var subDir in PuzzleGameScene.puzzleDirs.GetSubDirs()) {
			string subDirName = subDir.subDirectoryName;
			bool categoryPurchased = IsPuzzleCategoryPurchased(subDirName);

			// Each category needs a grid node of the same name under VBoxContainer.
			GridContainer container = scrollContainer.GetNode<GridContainer>("VBoxContainer/" + subDirName);
			container.Columns = columnsNo;

			// elementPaths and elements are indexed together, so the two lists must have the same
			// length and order.
			for(int element = 0; element < subDir.elementPaths.Count; ++element) {
				string elementName = subDir.elements[element];

				if(GalleryCache.IsInCache(subDirName, elementName)) {
					GalleryCacheInfo cacheInfo = GalleryCache.GetFromCache(subDirName, elementName);
					GalleryButton galleryButton = CreateGalleryButtonFromImage(container, GalleryButtonType.Puzzle, cacheInfo.image, buttonSize, cacheInfo.isDone);
					galleryButton.ShowLockedIcon(!categoryPurchased);
					galleryButton.SetRandomColor();
					// The bound arguments are fixed when the button is made, so a later purchase
					// only shows up after the gallery is rebuilt.
					galleryButton.Connect("pressed", this, "OpenPuzzleGame", new Godot.Collections.Array(subDirIndex, element, categoryPurchased));
				}
				else {
					PackedScene galleryPageScene = GD.Load<PackedScene>(subDir.elementPaths[element]);
					PuzzleContainer galleryPage = galleryPageScene.Instance() as PuzzleContainer;
					galleryPage.SetupPageId(subDirName, elementName);
					AddPageToViewPort(galleryPage);

					// Wait for image to draw, before taking a screenshot from viewport
					await ToSignal(VisualServer.Singleton, "frame_post_draw");

					bool allPuzzesAreMatchedInStorage = galleryPage.CheckIfAllPuzzesAreMatchedInStorage();

					GalleryButton galleryButton = CreateGalleryButton(container, GalleryButtonType.Puzzle, galleryPage.GetVisibleRect(), buttonSize, allPuzzesAreMatchedInStorage);
					galleryButton.ShowLockedIcon(!categoryPurchased);
					galleryButton.SetRandomColor();

					// It must be done here - to call method after signal 'frame_post_draw'
					galleryButton.Connect("pressed", this, "OpenPuzzleGame", new Godot.Collections.Array(subDirIndex, element, categoryPurchased));
					// The next visit takes the cached branch. PuzzleGameScene.OpenNewGame removes
					// a page's entry, so a puzzle that was played gets a fresh thumbnail.
					GalleryCache.AddToCache(subDirName, elementName, galleryButton.GetGalleryImage(), allPuzzesAreMatchedInStorage);
					RemovePageFromViewPort(galleryPage);
				}
			}

			++subDirIndex;
		}

		isGalleryCreated = true;
	}

	private bool IsPuzzleCategoryPurchased(string categoryName) {
		IapManager iapManager = IapManager.GetInstance(this);
		return iapManager.IsPuzzleCategoryPurchased(categoryName);
	}

	/// <summary>
	/// Locked categories open the parent check instead of the game; both wait until the gallery is
	/// fully built.
	/// </summary>
	private void OpenPuzzleGame(int subDir, int element, bool isPurchased) {
		if(isPurchased) {
			if(isGalleryCreated) {
				// Sets the shared cursor that PuzzleGameScene reads when it loads its page.
				PuzzleGameScene.puzzleDirs.SetCurrentElement(subDir, element);
				OpenNewScene("puzzle/PuzzleGameScene.tscn");
			}
		} else if(isGalleryCreated) {
			protectionPanel.OpenPanel();
		}
	}

	public override void CloseScene() {
		// When the protection panel is open, the first close request only hides it.
		if(protectionPanel.Visible) {
			protectionPanel.Visible = false;
			return;
		}

		if(isGalleryCreated) {
			base.CloseScene();
		}
	}
}
