using Godot;
using System.Collections.Generic;

/// <summary>
/// A pointing hand that walks the given destinations once, in the order they were added, saying
/// each one's sound as it arrives.
/// </summary>
public class Indicator : TextureRect
{
    private readonly List<Control> destinations = new List<Control>();
    private readonly List<string> soundNames = new List<string>();
    private int nextDestination = 0;

    public override void _Ready()
    {
        // Hidden until the first ShowIndicator.
        Visible = false;
    }

    public void AddDestination(Control control, string soundName)
    {
        destinations.Add(control);
        soundNames.Add(soundName);
    }

    public bool CanShowDestination()
    {
        return nextDestination < destinations.Count;
    }

    /// <summary>
    /// Moves to the centre of the next destination and plays its sound in the current language.
    /// Call only while CanShowDestination is true.
    /// </summary>
    public void ShowIndicator()
    {
        Visible = true;
        Control destination = destinations[nextDestination];
        Vector2 target = destination.RectGlobalPosition + destination.RectSize / 2;
        CreateTween().SetTrans(Tween.TransitionType.Sine).TweenProperty(this, "rect_global_position", target, 0.5f);
        GlobalAudioPlayer.GetPlayer(this).PlayAudioLocalized(soundNames[nextDestination]);
        nextDestination++;
    }

    public void HideIndicator()
    {
        Visible = false;
    }
}
