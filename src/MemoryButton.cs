/*
 * A memory card button that holds a face image and a background layer, both hidden until the card
 * is uncovered. SetupMemoryButton relies on the child nodes cached in _Ready, so it must be called
 * after the node is in the tree. Cover and uncover play a flip tween that squeezes the card
 * edge-on, swaps visibility at the midpoint and emits the matching signal there. Listeners
 * therefore hear of the change mid-flip, not at the end. The last tween is kept so the owning
 * scene can ask HasRunningAnimation and ignore clicks during a flip or hide.
 */
using Godot;

public class MemoryButton : TextureButton
{
    private static readonly float cardAnimationTime = 0.25f;
    /// <summary>
    /// Near-zero width at full height: the edge-on pose at the middle of a flip.
    /// </summary>
    private static readonly Vector2 squeezedX = new Vector2(0.01f, 1);
    private static readonly Vector2 squeezedXY = new Vector2(0.01f, 0.01f);

    /// <summary>
    /// Last tween started on this button, whether a flip or the hide animation.
    /// </summary>
    private SceneTreeTween tween;

    private TextureRect mainTexture;
    private Control bgTexture;
    /// <summary>
    /// Path of the face image; the game treats two cards as a pair when these strings are equal.
    /// </summary>
    private string resourceString;

    [Signal]
    public delegate void CoverMemoryButtonSignal(MemoryButton button);

    [Signal]
    public delegate void UncoverMemoryButtonSignal(MemoryButton button);

    public override void _Ready()
    {
        mainTexture = GetNode<TextureRect>("MainTexture");
        bgTexture = GetNode<Control>("BgTexture");
    }

    public void SetupMemoryButton(uint qe, PlaceDefinition placeDef, Vector2 size, Vector2 position)
    {
        resourceString = Utils.GetResourceName(qe) + placeDef.GetNameAsFileName(".png");
        mainTexture.Visible = false;
        mainTexture.Texture = GD.Load<Texture>("res://resources/" + resourceString);
        RectSize = RectMinSize = size;
        // With the pivot at the centre, the scale tweens squeeze the card around its middle rather
        // than its top-left corner.
        RectPivotOffset = size / 2;
        RectPosition = position;
        SetupBackground(qe, placeDef);
    }

    private void SetupBackground(uint qe, PlaceDefinition placeDef)
    {
        TextureRect grass = bgTexture.GetNode<TextureRect>("BgGrass");
        TextureRect sand = bgTexture.GetNode<TextureRect>("BgSand");
        TextureRect sea = bgTexture.GetNode<TextureRect>("BgSea");
        TextureRect icy = bgTexture.GetNode<TextureRect>("BgIce");

        BackgroundType enumType = GetBackgroundType(qe, placeDef);

        // At most one of the four layers is visible; for Solid all four are hidden.
        grass.Visible = enumType == BackgroundType.Grass;
        sand.Visible = enumType == BackgroundType.Sand;
        sea.Visible = enumType == BackgroundType.Sea;
        icy.Visible = enumType == BackgroundType.Ice;
    }

    private BackgroundType GetBackgroundType(uint qe, PlaceDefinition placeDef)
    {
        // Only qe values 4 and 3 let the place choose its background; every other value gets
        // Solid.
        if (qe == 4u || qe == 3u)
        {
            return placeDef.GetBackgroundType();
        }
        return BackgroundType.Solid;
    }

    public string GetResourceString()
    {
        return resourceString;
    }

    public void UncoverButton()
    {
        tween = CreateTween();
        // Squeeze for 0.25 s, swap the face in the callback, then expand back for 0.25 s.
        tween.TweenProperty(this, "rect_scale", squeezedX, cardAnimationTime);
        tween.TweenCallback(this, "UncoverCallback");
        tween.TweenProperty(this, "rect_scale", Vector2.One, cardAnimationTime);
    }

    private void UncoverCallback()
    {
        mainTexture.Visible = true;
        bgTexture.Visible = true;
        EmitSignal("UncoverMemoryButtonSignal", this);
    }

    public void CoverButton()
    {
        tween = CreateTween();
        tween.TweenProperty(this, "rect_scale", squeezedX, cardAnimationTime);
        tween.TweenCallback(this, "CoverCallback");
        tween.TweenProperty(this, "rect_scale", Vector2.One, cardAnimationTime);
    }

    private void CoverCallback()
    {
        mainTexture.Visible = false;
        bgTexture.Visible = false;
        EmitSignal("CoverMemoryButtonSignal", this);
    }

    public bool HasRunningAnimation()
    {
        // A SceneTreeTween becomes invalid once it finishes, so this is true only while a flip or
        // hide is playing.
        return this.tween != null && this.tween.IsValid();
    }

    public void RunHideAnimation()
    {
        // Parallel tweens: the card shrinks from 0.3 s to 1.05 s with a Back ease, and the fade to
        // transparent runs from 1.0 s to 1.2 s.
        tween = CreateTween().SetParallel();
        tween.TweenProperty(this, "rect_scale", squeezedXY, 0.75f)
            .From(Vector2.One)
            .SetTrans(Tween.TransitionType.Back)
            .SetEase(Tween.EaseType.InOut)
            .SetDelay(0.3f);
        tween.TweenProperty(this, "modulate", Colors.Transparent, 0.2f).SetDelay(1.0f);
    }
}
