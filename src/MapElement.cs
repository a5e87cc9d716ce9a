/*
 * Base for map sprites with a Face and a Back child. _Ready records the start x scale and z-index
 * and finds both children, and subclasses assign definition after calling base._Ready. Flips are
 * built on one SceneTreeTween whose steps run in sequence: squeeze to 1% width, swap the visible
 * child by callback, then stretch back. Selection enlarges the node by 1.5 and raises its z-index
 * by one, and a looping pulse can run on its own tween.
 */
using Godot;

public abstract class MapElement : Sprite {
    /// <summary>
    /// A 1% width keeps the node drawn while the visible side is swapped mid-flip.
    /// </summary>
    protected static readonly Vector2 squeezedX = new Vector2 (0.01f, 1);
    protected PlaceDefinition definition;
    
    protected bool canBeSelected = true;

    protected Sprite faceSprite;
    protected Sprite backSprite;

    protected SceneTreeTween tween;

    private SceneTreeTween pulseAnimationTween;

    /// <summary>
    /// Only the x component is kept, so every resize here sets a uniform scale based on it.
    /// </summary>
    private float scaleX;
    private int baseZIndex;

    public abstract int GetElementId();

    public override void _Ready() {
        scaleX = Scale.x;
        baseZIndex = ZIndex;
        faceSprite = GetNode<Sprite>("Face");
        backSprite = GetNode<Sprite>("Back");
    }

    public virtual Texture GetFaceTexture() {
        return faceSprite.Texture;
    }

    public virtual Texture GetShapeTexture() {
        return null;
    }

    public string GetNameAsFileName(string ext) {
        return definition.GetNameAsFileName(ext);
    }

    public string GetPlaceName() {
        return definition.GetName();
    }

    public PlaceDefinition GetPlaceDefinition() {
        return definition;
    }

    protected void HideBackSprite() {
        backSprite.Visible = false;
        faceSprite.Visible = true;
    }

    protected void ShowBackSprite() {
        backSprite.Visible = true;
        faceSprite.Visible = false;
    }

    public virtual void UncoverWithAnimation() {
        FinishCurrentTweenAnimation();
        RunUncoverAnimation();
    }

    /// <summary>
    /// Ignored while a flip is still running. Sequence: squeeze 0.2 s, show face, stretch 0.2 s,
    /// wait 1 s, squeeze, show back, stretch; 1.8 s in total.
    /// </summary>
    public virtual void UncoverAndCoverWithAnimation() {
        if (tween != null && tween.IsValid()) {
            return;
        }

        RunUncoverAnimation();
        RunSqueezeAnimation(this, scaleX, 1);
        tween.TweenCallback (this, "ShowBackSprite");
        RunStretchAnimation(this, scaleX);
    }

    private void RunUncoverAnimation() {
        tween = CreateTween();
        RunSqueezeAnimation(this, scaleX, delay: 0f);
        tween.TweenCallback (this, "HideBackSprite");
        RunStretchAnimation(this, scaleX);
    }

    protected void FinishCurrentTweenAnimation() {
        if (tween != null && tween.IsValid()) {
            // Advances 0.2 s per step until CustomStep reports the tween finished. Pending
            // callbacks therefore run and the sprites end in their final state; a 1 s delay takes
            // several steps.
            while (tween.CustomStep(0.2f)) {}
            tween = null;
        }
    }

    /// <summary>
    /// Both helpers append to the current tween, so tween must be created first, and their steps
    /// play one after another.
    /// </summary>
    protected void RunSqueezeAnimation(Node2D node, float scale = 1, float delay = 0) {
        tween.TweenProperty (node, "scale", squeezedX * scale, 0.2f).SetDelay (delay);
    }

    protected void RunStretchAnimation(Node2D node, float scale = 1) {
        tween.TweenProperty (node, "scale", Vector2.One * scale, 0.2f);
    }

    /// <summary>
    /// A running flip is finished first, so it neither leaves the element squeezed nor changes the
    /// sides afterwards; Back's scale is reset as well.
    /// </summary>
    public void SetCovered(bool isCovered) {
        FinishCurrentTweenAnimation();
        backSprite.Visible = isCovered;
        backSprite.Scale = Vector2.One;
        faceSprite.Visible = !isCovered;
    }

    /// <summary>
    /// Based on Back's visibility only.
    /// </summary>
    public bool IsCovered() {
        return backSprite.Visible;
    }

    public bool CanBeSelected() {
        return canBeSelected;
    }

    public virtual void SelectElement() {
        ScaleAndMoveUpElement();
    }

    public virtual void UnselectElement() {
        ScaleDownAndBringBackElement();
    }

    protected void ScaleAndMoveUpElement() {
        // Uses 1.5 times the start scale rather than the current one, so selecting again does not
        // grow the node further.
        Scale = Vector2.One * (scaleX * 1.5f);
        ZIndex = baseZIndex + 1;
    }

    protected void ScaleDownAndBringBackElement() {
        Scale = Vector2.One * scaleX;
        ZIndex = baseZIndex;
    }

    public void RunPulseAnimation() {
        pulseAnimationTween = CreateTween();
        // Zero loops means endless repetition: grow to 1.35× over 0.6 s, then shrink back over 0.6
        // s.
        pulseAnimationTween.SetLoops(0);
        pulseAnimationTween.TweenProperty (this, "scale", Vector2.One * scaleX * 1.35f, 0.60f);
        pulseAnimationTween.TweenProperty (this, "scale", Vector2.One * scaleX, 0.60f);
    }

    public void StopPulseAnimation() {
        // Requires an earlier RunPulseAnimation call; the field is null before it.
        pulseAnimationTween.Stop();
        pulseAnimationTween = null;
    }
}
