/*
 * A level button that shows up to three stars for its score and a lock icon. It can also run an
 * endless pulse to mark the next level to play, or a one-off star pop-in after a best score.
 * regionFlag lets a LevelButtonContainer find it.
 */
using Godot;
using System;

public class LevelButton : TextureButton
{
    [Export]
    public RegionFlagEnum regionFlag;
    /// <summary>
    /// Filled in _Ready in right, middle, left order, so a single star shows only the right one.
    /// </summary>
    private Godot.Collections.Array<TextureRect> stars = new Godot.Collections.Array<TextureRect> { };
    private Godot.Vector2 scale;
    private TextureRect lockIcon;

    public override void _Ready()
    {
        stars.Add(GetNode<TextureRect>("StarRight"));
        stars.Add(GetNode<TextureRect>("StarMiddle"));
        stars.Add(GetNode<TextureRect>("StarLeft"));
        // The scale at load, which the pulse grows from and returns to.
        scale = RectScale;
        lockIcon = GetNode<TextureRect>("LockedIcon");
    }

    public void SetupLevelButton(bool isEnabled, int starsCount, bool isLocked = false)
    {
        Visible = true;
        Disabled = !isEnabled;
        lockIcon.Visible = isEnabled && isLocked;

        ShowStars(starsCount);
    }

    public void RunStarsAnimation()
    {
        SceneTreeTween sceneTreeTween = CreateTween();
        _ = sceneTreeTween
            .SetEase(Godot.Tween.EaseType.Out)
            .SetTrans(Godot.Tween.TransitionType.Back);

        foreach (TextureRect star in stars)
        {
            // Each star starts near zero. Tween steps run in sequence, so each star waits 0.2 s
            // and then grows for 0.85 s, one after another.
            star.RectScale = Vector2.One * 0.01f;
            _ = sceneTreeTween
                .TweenProperty(star, "rect_scale", Vector2.One, 0.85f)
                .SetDelay(0.2f);
        }
    }

    public void RunPulseAnimation()
    {
        SceneTreeTween sceneTreeTween = CreateTween();
        // SetLoops(0) repeats the tween forever: wait 1.2 s, grow to 1.2 times the base scale,
        // then shrink back.
        sceneTreeTween
            .SetLoops(0)
            .SetTrans(Godot.Tween.TransitionType.Sine);

        _ = sceneTreeTween
            .TweenProperty(this, "rect_scale", scale * 1.2f, 0.3f)
            .SetEase(Godot.Tween.EaseType.Out)
            .SetDelay(1.2f);

        _ = sceneTreeTween
            .TweenProperty(this, "rect_scale", scale, 0.3f)
            .SetEase(Godot.Tween.EaseType.In);
    }

    private void ShowStars(int count)
    {
        // Counts above three are capped; this method only turns stars on.
        count = Math.Min(count, 3);
        for (int i = 0; i < count; i++)
        {
            stars[i].Visible = true;
        }
    }
}
