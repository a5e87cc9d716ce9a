/*
 * A map-mode button tagged with a quiz element that plays a click on release and shows its
 * Selection panel while chosen.
 */
using Godot;

public class MapModeButton : TextureButton
{
    [Export]
    public QuizElementEnum quizElement;
    private Panel selection;

    public override void _Ready()
    {
        selection = GetNode<Panel>("Selection");
        Connect("button_up", this, nameof(PlayClickSound));
    }

    private void PlayClickSound()
    {
        GlobalAudioPlayer.GetPlayer(this).PlayAudio("click.mp3");
    }

    public void ToggleSelection(bool value)
    {
        selection.Visible = value;
    }
}
