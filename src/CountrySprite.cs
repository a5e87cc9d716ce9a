/*
 * Country map element: when selected, its flag pole point stays in place, and its flips animate
 * the Face and Back children rather than the whole node.
 */
using Godot;

public class CountrySprite : MapElement {
    [Export]
    private CountryId countryId = CountryId.Unspecified;

    private readonly Vector2 flagPoleScaleOffset = new Vector2(-48, 234);

    private Vector2 basePosition;

    public override void _Ready() {
        base._Ready();
        definition = DefinitionManager.GetCountryDefinition((int)countryId);
    }

    public override int GetElementId() {
        return (int)countryId;
    }

    /// <summary>
    /// The net shift is offset × (old scale − new scale), which keeps the local point (-48, 234)
    /// fixed on screen; for a scale going from 1 to 1.5, the node moves by (24, -117).
    /// </summary>
    public override void SelectElement() {
        basePosition = Position;
        Position = Position + flagPoleScaleOffset * Scale;
        ScaleAndMoveUpElement();
        Position = Position - flagPoleScaleOffset * Scale;
    }

    public override void UnselectElement() {
        // Restores the position that SelectElement saved, so this must follow a selection.
        ScaleDownAndBringBackElement();
        Position = basePosition;
    }

    public override void UncoverWithAnimation() {
        FinishCurrentTweenAnimation();
        RunUncoverAnimation();
    }

    public override void UncoverAndCoverWithAnimation() {
        if (tween != null && tween.IsValid()) {
            return;
        }

        RunUncoverAnimation();

        // Covers again after a 1 s delay. Back was left squeezed by the uncover step, so here it
        // stretches back to full size.
        RunSqueezeAnimation(faceSprite, 1, 1);
        tween.TweenCallback (this, "ShowBackSprite");
        RunStretchAnimation(backSprite, 1);
    }

    private void RunUncoverAnimation() {
        tween = CreateTween();

        // Back squeezes away, and Face is set squeezed before it stretches, so Face appears to
        // grow out of the flip.
        RunSqueezeAnimation(backSprite, delay: 0f);
        tween.TweenCallback (this, "HideBackSprite");
        faceSprite.Scale = MapElement.squeezedX;
        RunStretchAnimation(faceSprite);
    }
} 
