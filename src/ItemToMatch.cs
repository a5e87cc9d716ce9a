/*
 * A panel with a shape outline and an item picture, set up from a place definition in the same way
 * as ItemShape. It can be dragged until DisableItemDragging is called, and it can store and
 * restore a local start position. Hit-testing uses only the outline texture's area, not the whole
 * panel.
 */
using Godot;
using Godot.Collections;

public class ItemToMatch : Panel, IGameItem
{
	/// <summary>
	/// Starts as draggable, and once dragging is disabled nothing here turns it back on.
	/// </summary>
	private bool canBeDragged = true;
	private PlaceDefinition placeDefinition;
	private string resourceTextureName;
	private Vector2 initialPosition;

	private TextureRect shapeTexture;
	private TextureRect itemTexture;

	public override void _Ready() {
		shapeTexture = GetNode<TextureRect>("ShapeTexture");
		itemTexture = GetNode<TextureRect>("ItemTexture");
	}

	public void SetupItemToMatch(uint quizElement, PlaceDefinition placeDef) {
		placeDefinition = placeDef;
		resourceTextureName = placeDefinition.GetNameAsFileName(".png");

		string resourcePath = Utils.GetResourcePath(quizElement);
		shapeTexture.Texture = GD.Load<Texture>(resourcePath + "shapes/" + resourceTextureName);
		itemTexture.Texture = GD.Load<Texture>(resourcePath + resourceTextureName);
		itemTexture.SetAnchorsAndMarginsPreset(Control.LayoutPreset.Center, Control.LayoutPresetMode.KeepSize);
        itemTexture.RectPivotOffset = itemTexture.RectSize / 2;
		// The zoom is taken from the outline texture, so the picture is fitted to the outline.
		itemTexture.RectScale = Vector2.One * Utils.GetScalledTextureZoom(shapeTexture, shapeTexture.Texture);
	}

	public void PlaySound() {
		string file = placeDefinition.GetSoundFileName();
		if(file != "")
			GlobalAudioPlayer.GetPlayer(this).PlayAudioLocalized(file);
	}

	public void DisableItemDragging() {
		canBeDragged = false;
	}

	//--- IGameItem implementation

	public bool CanBeDragged() {
		return canBeDragged;
	}
	
	public string GetResourceTextureName() {
		return resourceTextureName;
	}

	public void SetInitialPosition() {
		// Stores the local RectPosition. RestoreInitialPosition and GetInitialPosition give the
		// default zero vector until this has been called.
		initialPosition = RectPosition;
	}

	public void RestoreInitialPosition() {
		RectPosition = initialPosition;
	}

	public Vector2 GetInitialPosition() {
		return initialPosition;
	}

	public bool IsPointInside(Vector2 point) {
		// Touches on the panel outside the outline area do not count as hits.
		return shapeTexture.GetGlobalRect().HasPoint(point);
	}
}
