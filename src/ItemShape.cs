/*
 * A clickable panel that shows a shape button with an item picture centred over it, and re-emits
 * each press of the button as ItemShapeClickSignal carrying the panel itself. SetupHiddenShape
 * loads both textures from the quiz element's resource folder and hides the panel; one of the
 * SetupVisible calls then places it, scales it and shows it. The animation methods only add
 * rect_position and rect_scale steps, each animTime long, to a SceneTreeTween the caller supplies,
 * so the caller decides when they start and in what order. Sound plays only while the item picture
 * is visible, which ShowItemTexture turns on.
 */
using Godot;

public class ItemShape : Panel, IGameItem
{
    private static readonly float smallItemScale = 0.42f;
    private static readonly float animTime = 0.6f;

	[Signal]
	public delegate void ItemShapeClickSignal(ItemShape button);

	private PlaceDefinition placeDefinition;
	private string resourceTextureName;
	private TextureButton shapeTexture;
	private TextureRect itemTexture;
    private Vector2 positionVec;

	/// <summary>
	/// Must run before any other method here, because they all use the two child nodes fetched
	/// here.
	/// </summary>
	public override void _Ready() {
		shapeTexture = GetNode<TextureButton>("ShapeTexture");
		itemTexture = GetNode<TextureRect>("ItemTexture");
		shapeTexture.Connect("pressed", this, "OnButtonClick");
	}

	public void EnableItem(bool value) {
		shapeTexture.Disabled = !value;
	}

	private void OnButtonClick() {
		EmitSignal("ItemShapeClickSignal", this);
	}

	public void PlaySoundIfUncovered() {
		// Nothing plays while the item picture is hidden.
		if(false == itemTexture.Visible)
			return;

		string file = placeDefinition.GetSoundFileName();
		// An empty file name means the place has no sound.
		if(file != "")
			GlobalAudioPlayer.GetPlayer(this).PlayAudioLocalized(file);
	}

	//--- for animations

	public void SetupHiddenShape(uint quizElement, PlaceDefinition placeDef) {
		Visible = false;
		placeDefinition = placeDef;
		resourceTextureName = placeDefinition.GetNameAsFileName(".png");

		string resourcePath = Utils.GetResourcePath(quizElement);
		// The outline is loaded from a "shapes/" subfolder and the picture from the folder itself,
		// under the same file name.
		shapeTexture.TextureNormal = GD.Load<Texture>(resourcePath + "shapes/" + resourceTextureName);
		itemTexture.Texture = GD.Load<Texture>(resourcePath + resourceTextureName);
		itemTexture.SetAnchorsAndMarginsPreset(Control.LayoutPreset.Center, Control.LayoutPresetMode.KeepSize);
        // The pivot is set after the centre preset, so it uses the kept size, and the scale below
        // then shrinks or grows the picture around its centre.
        itemTexture.RectPivotOffset = itemTexture.RectSize / 2;
		itemTexture.RectScale = Vector2.One * Utils.GetScalledTextureZoom(shapeTexture, shapeTexture.TextureNormal);
	}

	public void SetupVisibleShape(float x, float y, float scale) {
        positionVec.x = x;
        positionVec.y = y;
        // positionVec is reused as scratch storage, and the animation methods overwrite it.
        RectPosition = positionVec;
        RectScale = Vector2.One * scale;
		Visible = true;
	}

	public void SetupVisibleSmallShape(float x, float y) {
        SetupVisibleShape(x, y, smallItemScale);
	}
	
	public void RunBigToSmallAnimation(SceneTreeTween tween, int direction, float smallItemYPos) {
		positionVec.x = CalculateSmallItemPositionX(direction);
		positionVec.y = smallItemYPos;
		RunPositionAnimation(tween, positionVec);
		// The scale jumps to 1 at once and then shrinks to smallItemScale.
		RunScaleAnimation(tween, Vector2.One, Vector2.One * smallItemScale);
	}

	public void RunSmallToBigAnimation(SceneTreeTween tween, Vector2 mainShapePos) {
		RunPositionAnimation(tween, mainShapePos);
		// Grows from whatever scale the panel has now, so it also works if an earlier scale tween
		// was cut short.
		RunScaleAnimation(tween, RectScale, Vector2.One);
	}

	public void RunShowSmallItemAnimation(SceneTreeTween tween) {
		RunScaleAnimation(tween, Vector2.One * 0.01f, Vector2.One * smallItemScale);
	}
	
	/// <summary>
	/// The target is the left edge that puts the small copy's centre one step of (220 + half width)
	/// from this panel's centre. The offset subtracts the small half width because scaling here
	/// pivots at the top-left. Example: x=100, width 400, so w=200. Direction 1 gives
	/// 300+420-84=636, and direction -1 gives 300-420-84=-204.
	/// </summary>
	public float CalculateSmallItemPositionX(int direction) {
		float w = RectSize.x * 0.5f;
		return RectPosition.x + w + direction * (220 + w) - (w * smallItemScale);
	}

	private void RunPositionAnimation(SceneTreeTween tween, Vector2 end) {
		tween.TweenProperty(this, "rect_position", end, animTime);
	}

	private void RunScaleAnimation(SceneTreeTween tween, Vector2 start, Vector2 end) {
		// The start scale is applied immediately, even when the tween will only reach this step
		// later.
		RectScale = start;
		tween.TweenProperty(this, "rect_scale", end, animTime);
	}

	//--- IGameItem implementation

	public bool IsPointInside(Vector2 point) {
		return GetGlobalRect().HasPoint(point);
	}

	public bool CanBeDragged() {
		return true;
	}
	
	public string GetResourceTextureName() {
		return resourceTextureName;
	}

	public void ShowItemTexture() {
		itemTexture.Visible = true;
	}
}
