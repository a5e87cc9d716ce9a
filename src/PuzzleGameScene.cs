/*
 * Runs a single puzzle page. It loads the current element's PuzzleContainer into the GUI layer and
 * shuffles the pieces on a deferred call. It then moves PuzzleRect pieces with one finger at a
 * time. A piece dropped near its solved spot locks there, and when every piece is matched a sound
 * and a full-screen ad follow. The static puzzleDirs catalogue and its current-element cursor are
 * shared with the gallery. Progress is saved before moving to the next or previous puzzle and when
 * the scene leaves the tree.
 */
using Godot;
using System.Collections.Generic;

public class PuzzleGameScene : BaseScene
{
	/// <summary>
	/// -1 means no finger is dragging; otherwise it holds the index of the touch that owns the
	/// drag.
	/// </summary>
	private int currentDragIndex = -1;

	private PuzzleContainer puzzleContainer;
	private PuzzleRect draggedPuzzleRect;
	private CanvasLayer guiLayer;
	/// <summary>
	/// The offset from the finger to the piece's origin, so the piece does not jump under the
	/// finger.
	/// </summary>
	private Vector2 deltaPosition;

	private SpeakAnimButton speakerButton;

	/// <summary>
	/// Built once by the static initializer, and the gallery uses the same object.
	/// </summary>
	public static GalleryDir puzzleDirs = CreateGallery();

	public override void _Ready() {
		base._Ready();

		guiLayer = GetNode<CanvasLayer>("GuiLayer");

		guiLayer.GetNode<TextureButton>("RefreshButton").Connect("pressed", this, "ShufflePuzzleAndUnlock");
		guiLayer.GetNode<TextureButton>("NextButton").Connect("pressed", this, "OpenNextPuzzle");
		guiLayer.GetNode<TextureButton>("PrevButton").Connect("pressed", this, "OpenPrevPuzzle");
		GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");

		speakerButton = guiLayer.GetNode<SpeakAnimButton>("SpeakerButton");
		speakerButton.Connect("pressed", this, "OnSpeakerButtonClicked");

		OpenNewGame();
	}

	/// <summary>
	/// The order of AddSubDir calls sets the category indices the gallery uses. The category names
	/// must also match its grid node names and the "animals" background check.
	/// </summary>
	private static GalleryDir CreateGallery() {
		GalleryDir galleryDir = new GalleryDir("puzzle");

		galleryDir.AddSubDir("animals", new List<string>() {
			"Alligator",
			"Alpaca",
			"Bear",
			"Elephant",
			"Fox",
			"Giraffe",
			"Kangaroo",
			"Koala",
			"Lion",
			"Moose",
			"Panda",
			"Pinguin",
			"PolarBear",
			"Rhino",
			"Sloth",
			"Tucan",
			"Zebra"
		});
		galleryDir.AddSubDir("flags", new List<string>() {
			"CocosIslands",
			"Dominika",
			"Ecuador",
			"Eswatini",
			"Grenada",
			"Nepal",
			"SaintPierre",
			"SriLanka",
			"Zimbabwe"
		});
		galleryDir.AddSubDir("famousPlaces", new List<string>() {
			"AngelFalls",
			"BigBen",
			"Colloseum",
			"Kilimanjaro",
			"Moai",
			"Reef",
			"StatueOfLiberty",
			"Stonehenge",
			"Sydney",
			"WorldMap"
		});
		galleryDir.AddSubDir("foods", new List<string>() {
			"Banana",
			"Burger",
			"Churros",
			"Croissant",
			"FishAndChips",
			"Fries",
			"Macaron",
			"Pizza",
			"Pretzel",
			"Steak",
			"Sushi",
		});
		return galleryDir;
	}

	public override void _ExitTree() {
		base._ExitTree();
		puzzleContainer.SavePuzzlesToFile();
	}

	private void ShufflePuzzleAndSaveInitialPositions() {
		// Passes true; this is the variant that runs right after a page loads.
		puzzleContainer.ShufflePuzzle(true, puzzleContainer.puzzlePlacement);
	}
	
	private void ShufflePuzzleAndUnlock() {
		// Passes false; the refresh button uses this one.
		puzzleContainer.ShufflePuzzle(false, puzzleContainer.puzzlePlacement);
	}

	private void OpenNextPuzzle() {
		puzzleContainer.SavePuzzlesToFile();

		puzzleDirs.GotoNextElement();
		// Keeps stepping until the current element belongs to a purchased category.
		IapManager iapManager = IapManager.GetInstance(this);
		while(!iapManager.IsPuzzleCategoryPurchased(puzzleDirs.GetCurrentSubDir()))
			puzzleDirs.GotoNextElement();

		OpenNewGame();
	}
	
	private void OpenPrevPuzzle() {
		puzzleContainer.SavePuzzlesToFile();

		puzzleDirs.GotoPrevElement();
		IapManager iapManager = IapManager.GetInstance(this);
		while(!iapManager.IsPuzzleCategoryPurchased(puzzleDirs.GetCurrentSubDir()))
			puzzleDirs.GotoPrevElement();

		OpenNewGame();
	}
	
	private void OpenNewGame() {
		// The old page is only queued for freeing, so it stays until the end of the frame.
		if(puzzleContainer != null)
			puzzleContainer.QueueFree();

		PackedScene puzzlePageScene = GD.Load<PackedScene>(puzzleDirs.GetCurrentElementResourcePath());
		puzzleContainer = puzzlePageScene.Instance() as PuzzleContainer;
		// Drops the cached thumbnail so the gallery draws it again with this session's progress.
		GalleryCache.RemoveFromCache(puzzleDirs.GetCurrentSubDir(), puzzleDirs.GetCurrentElement());
		puzzleContainer.SetupPageId(puzzleDirs.GetCurrentElementId());
		guiLayer.AddChild(puzzleContainer);
		// Child index 2 puts the page after the first two GUI layer children and before the rest
		// in drawing order.
		guiLayer.MoveChild(puzzleContainer, 2);

		speakerButton.Visible = (puzzleContainer.GetPlaceDefinition() != null);

		SetupBackground();

		// Deferred, so the shuffle runs after the new container has been added to the tree.
		CallDeferred("ShufflePuzzleAndSaveInitialPositions");
	}

	private void SetupBackground() {
		bool isAnimalsCategory = (puzzleDirs.GetCurrentSubDir() == "animals");
		guiLayer.GetNode<TextureRect>("BackgroundSunny").Visible = isAnimalsCategory;
		guiLayer.GetNode<TextureRect>("BackgroundTable").Visible = !isAnimalsCategory;
	}

	private void OnSpeakerButtonClicked() {
		PlaceDefinition placeDefinition = puzzleContainer.GetPlaceDefinition();
		if(placeDefinition == null)
			return;

		string file = placeDefinition.GetSoundFileName();
		if(file != "")
			speakerButton.StartSpeakAnimation(LanguageManager.GetCurrentLanguage().GetLanguageCode() + "/" + file);
	}

	private void OnGameFinished() {
		PlayAudio("correct.mp3");

		AdsManager adsManager = AdsManager.GetInstance(this);
		adsManager.ShowFullScreenAd(0.92f);
	}

	public override void _Input(InputEvent inputEvent) {
		base._Input(inputEvent);

		if(inputEvent is InputEventScreenTouch touch) {
			HandleTouchEvent(touch);
			return;
		}

		if(inputEvent is InputEventScreenDrag drag) {
			HandleDragEvent(drag);
			return;
		}
	}

	private void HandleTouchEvent(InputEventScreenTouch touch) {
		if(touch.Pressed) {
			// While one finger is dragging, further touches are ignored.
			if(currentDragIndex >= 0)
				return;

			PuzzleRect puzzleRect = GetItemAtPosition(puzzleContainer, touch.Position) as PuzzleRect;
			if(puzzleRect == null)
				return;

			draggedPuzzleRect = puzzleRect;
			// Making it the last child draws the dragged piece above all the others.
			puzzleContainer.MoveChild(draggedPuzzleRect, puzzleContainer.GetChildCount() - 1);
			// Example: piece at (100,50) and touch at (130,70) give a delta of (-30,-20), so
			// dragging to (200,200) puts the piece at (170,180).
			deltaPosition = draggedPuzzleRect.RectPosition - touch.Position;
			currentDragIndex = touch.Index;
		}
		else {
			// Only the finger that started the drag can end it.
			if(currentDragIndex != touch.Index)
				return;

			if(draggedPuzzleRect != null && draggedPuzzleRect.IsPlacedNearInitialPosition()) {
				draggedPuzzleRect.SetInitialPositionAndLock();
				// Locked pieces are moved to index 1, behind the pieces that are still loose.
				puzzleContainer.MoveChild(draggedPuzzleRect, 1);

				if(puzzleContainer.CheckIfAllPuzzesAreMatchedInCurrentGame()) {
					OnGameFinished();
				}
				else {
					PlayAudio("click.mp3");
				}
			}

			// These reset whether or not the piece snapped; a piece that did not snap stays where
			// it was dropped.
			draggedPuzzleRect = null;
			deltaPosition = Vector2.Zero;
			currentDragIndex = -1;
		}

		Update();
	}

	private void HandleDragEvent(InputEventScreenDrag drag) {
		if(drag.Index != currentDragIndex)
			return;

		if(draggedPuzzleRect == null)
			return;

		// A locked piece can still be picked up and own the drag, but it does not move.
		if(draggedPuzzleRect.CanBeDragged())
			draggedPuzzleRect.RectPosition = drag.Position + deltaPosition;
	}
}
