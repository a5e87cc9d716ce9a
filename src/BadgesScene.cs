/*
 * Lists the badges and spreads their setup over frames: _Process calls SetupBadge on one GuiLayer
 * child per frame, so the page checks for all badges do not run in a single frame.
 */
using Godot;

public class BadgesScene : BaseScene
{
	private CanvasLayer guiLayer;
	private int lastSetupedBadgeId = 0;
	private AnimatedHelpButton animatedHelpButton;

    public override void _Ready()
	{
		base._Ready();
		guiLayer = GetNode<CanvasLayer>("GuiLayer");
		guiLayer.GetNode<TextureButton>("ExitButton").Connect("pressed", this, "CloseScene");
		animatedHelpButton = guiLayer.GetNode<AnimatedHelpButton>("HelpButton");
		animatedHelpButton.Connect("pressed", this, "OnHelpButtonClick");
	}

	public override void _Process(float delta)
	{
		base._Process(delta);

		// Once the index passes the last child, every frame returns here without doing anything.
		if (lastSetupedBadgeId >= guiLayer.GetChildCount()) { return; }

		// Children that are not Badges, such as the buttons, are skipped but still use up a frame.
		Badge badge = guiLayer.GetChild(lastSetupedBadgeId++) as Badge;
		if (badge != null)
		{
			badge.SetupBadge();
		}
	}

	private void OnHelpButtonClick()
	{
		animatedHelpButton.PlaySpeakAnimation("collect_badges.mp3");
	}
}
