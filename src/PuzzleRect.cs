/*
 * A puzzle piece texture. Because of [Tool], _Ready also runs in the editor, where PartId is set
 * to the number of PuzzleRect siblings that come before this one. At run time SaveInitialPosition
 * records the solved global position, moves are animated over 0.7 seconds, and a drop within
 * snapDistance pixels of that position snaps the piece and locks it.
 */
using Godot;

[Tool]
public class PuzzleRect : TextureRect, IGameItem
{
	private static readonly int snapDistance = 30;

	private bool canBeDragged = true;
	private Vector2 initialPosition;

	[Export]
	public int PartId = 0;

	public override void _Ready() {
		CalculatePartIdInTheEditor();
	}

	private void CalculatePartIdInTheEditor() {
		// Only runs in the editor; in a running game PartId keeps its exported value.
		if(Engine.EditorHint) {
			Control parent = GetParent<Control>();
			int id = 0;
			// Example: for the siblings Sprite, PuzzleRect A, Label, PuzzleRect B, piece B gets id
			// 1.
			foreach(var child in parent.GetChildren()) {
				if(child is PuzzleRect) {
					if(child == this)
						break;
					++id;
				}
			}
			PartId = id;
		}
	}

	public bool CanBeDragged() {
		return canBeDragged;
	}

	public void SaveInitialPosition() {
		initialPosition = this.RectGlobalPosition;
	}

	public void MoveWithAnimation(Vector2 position) {
		// Subtracting half the size centres the piece on the given point.
		SetPositionWithAnimation(position - RectSize / 2);
	}

	public void SetPositionAndUnlock(Vector2 position) {
		SetPositionWithAnimation(position - RectSize / 2);
		// Dragging is allowed again at once, while the tween is still running.
		canBeDragged = true;
	}

	private void SetPositionWithAnimation(Vector2 position) {
		
		CreateTween()
		.SetTrans(Tween.TransitionType.Quart)
		.SetEase(Tween.EaseType.Out)
		.TweenProperty(this, "rect_global_position", position, 0.7f);
	}

	public void SetInitialPositionAndLock() {
		RectGlobalPosition = initialPosition;
		canBeDragged = false;
	}

	public bool IsPlacedNearInitialPosition() {
		// Example: solved spot (100,100) and current spot (120,120) are about 28.3 apart and snap;
		// (125,120) is about 32 apart and does not.
		return (RectGlobalPosition.DistanceTo(initialPosition) <= snapDistance);
	}

	public bool IsPointInside(Vector2 point) {
		return GetGlobalRect().HasPoint(point);
	}
}
