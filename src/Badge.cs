/*
 * Decides whether a badge has been earned and plays the animation that presents it. SetupBadge
 * builds a texture base name from gameType plus either namedCategory (puzzle, coloring,
 * differences) or quizElement. It loads the "_d" variant as this node's own texture and the plain
 * variant into the "Granted" child, and shows that child only when the badge counts as earned. For
 * the three gallery game types the check instances every page of the named category and reads its
 * stored progress. Any other type asks GameScoreStorage whether every game mode for the type and
 * element pair has a score.
 */
using Godot;
using System;

public class Badge : TextureRect
{
	[Export]
	public string namedCategory;

	[Export]
	public GameTypeEnum gameType = GameTypeEnum.findOnMap;

	[Export]
	public QuizElementEnum quizElement = QuizElementEnum.country;

	private string textureName;
	private TextureRect grantedTexture;

    public override void _Ready()
	{
		// SetupBadge and RunGrantAnimation both use this child, so _Ready must have run before
		// either is called.
		grantedTexture = GetNode<TextureRect>("Granted");
	}

	public void SetupBadge()
	{
		if (gameType == GameTypeEnum.puzzle || gameType == GameTypeEnum.coloring || gameType == GameTypeEnum.differences) {
			// Example: gameType coloring with namedCategory "Animals" gives
			// "badges/coloring_animals"; findOnMap with quizElement country gives
			// "badges/findonmap_country".
			textureName = "badges/" + gameType.ToString().ToLower() + "_" + namedCategory.ToString().ToLower();
		} else {
			textureName = "badges/" + gameType.ToString().ToLower() + "_" + quizElement.ToString().ToLower();
		}
		grantedTexture.Texture = GD.Load<Texture>("res://resources/" + textureName + ".png");
		Texture = GD.Load<Texture>("res://resources/" + textureName + "_d.png");
		grantedTexture.Visible = CheckIfBadgeIsGranted();
	}

	public bool IsGranted()
	{
		// Returns whatever the last SetupBadge or RunGrantAnimation left visible, not a fresh
		// check of storage.
		return grantedTexture.Visible;
	}

	public void RunGrantAnimation(int badgeNo)
	{
		// Badges that are not earned keep their normal place and scale and get no animation.
		if (!CheckIfBadgeIsGranted()) { return; }

		// The pivot is centred so scaling grows from the middle; the badge starts almost invisible
		// at the screen centre, and its layout position is kept as the place to fly back to.
		RectPivotOffset = RectSize * 0.5f;
		RectScale = Vector2.One * 0.01f;
        Vector2 targetPosition = RectPosition;
        RectPosition = Utils.GetScreenSize() * 0.5f - RectPivotOffset;
        grantedTexture.Visible = true;

        var tween = CreateTween().SetTrans(Tween.TransitionType.Back).SetEase(Tween.EaseType.Out);
		// The stagger matches one full cycle: 1.4 s grow + 1.6 s hold + 0.8 s return = 3.8 s.
		// Badge 0 starts after 0.3 s and badge 1 after 4.1 s, so their animations do not overlap.
		tween.TweenInterval(0.3f + badgeNo * 3.8f);

		tween.Chain().TweenCallback(this, "RunParticleAnimationWithSound");
		// Runs in the same step as the callback, so particles and sound start as the badge begins
		// to grow to 2.5x.
		tween.SetParallel().TweenProperty(this, "rect_scale", Vector2.One * 2.5f, 1.4f);
		tween.Chain().TweenInterval(1.6f);
		// Shrinks back to normal size while the parallel tween below moves it to the remembered
		// layout position.
		tween.Chain().TweenProperty(this, "rect_scale", Vector2.One, 0.8f);
		tween.SetParallel().TweenProperty(this, "rect_position", targetPosition, 0.8f);
	}

	private void RunParticleAnimationWithSound()
	{
		GetNode<CPUParticles2D>("Control/CPUParticles2D").Restart();
		GlobalAudioPlayer.GetPlayer(this).PlayAudio("badge_granted.mp3");
	}

	private bool CheckIfBadgeIsGranted()
	{
		if (gameType == GameTypeEnum.puzzle)
		{
			return IsPuzzleCategoryDone();
		}
		else if (gameType == GameTypeEnum.coloring)
		{
			return IsColoringCategoryDone();
		}
		else if (gameType == GameTypeEnum.differences)
		{
			return IsDifferencesCategoryDone();
		}

		// Both enum values are cast to uint to look up the game modes that must all have a stored
		// score.
		return GameScoreStorage.HasAllScoreFor(GameModeManager.GetGameModes((uint)gameType, (uint)quizElement));
	}

	private bool IsPuzzleCategoryDone()
	{
		// Each page scene is instanced only to read its saved state and is freed at once. The loop
		// stops at the first unfinished page, and a category with no elements counts as done.
		GallerySubDir puzzleSubDir = PuzzleGameScene.puzzleDirs.GetSubDir(namedCategory);
		for (int i = 0; i < puzzleSubDir.elements.Count; ++i)
		{
			var page = GD.Load<PackedScene>(puzzleSubDir.elementPaths[i]).Instance() as PuzzleContainer;
			page.SetupPageId(puzzleSubDir.subDirectoryName, puzzleSubDir.elements[i]);

			bool isDone = page.CheckIfAllPuzzesAreMatchedInStorage();
			page.QueueFree();

			if (!isDone) { return false; }
		}

		return true;
	}

	private bool IsColoringCategoryDone()
	{
		GallerySubDir coloringSubDir = ColoringGameScene.coloringDirs.GetSubDir(namedCategory);
		for (int i = 0; i < coloringSubDir.elements.Count; ++i)
		{
			var page = GD.Load<PackedScene>(coloringSubDir.elementPaths[i]).Instance() as ColoringPage;
			page.SetupPageAndLoadFromFile(coloringSubDir.subDirectoryName, coloringSubDir.elements[i]);

			bool isDone = page.WasColoredCorrectly();
			page.QueueFree();

			if (!isDone) { return false; }
		}

		return true;
	}

	private bool IsDifferencesCategoryDone()
	{
		GallerySubDir differenceSubDir = DifferencesGameScene.differenceDirs.GetSubDir(namedCategory);
		for (int i = 0; i < differenceSubDir.elements.Count; ++i)
		{
			// Differences pages only need their Control root passed to the static gallery check.
			var page = GD.Load<PackedScene>(differenceSubDir.elementPaths[i]).Instance() as Control;

			bool isDone = DifferencesGalleryScene.CheckIfAllDifferencesAreUncoverInStorage(differenceSubDir.subDirectoryName, differenceSubDir.elements[i], page);
			page.QueueFree();

			if (!isDone) { return false; }
		}

		return true;
	}
}
