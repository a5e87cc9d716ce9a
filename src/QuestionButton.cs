/*
 * An answer button for the four-choice quiz: it shows an element's face, remembers whether it is
 * the right answer, and turns green or red when marked.
 */
using Godot;

public class QuestionButton : TextureButton {
    [Signal]
    public delegate void QuestionButtonClickedSignal(QuestionButton button);

    private TextureRect texture;
    
    private bool isCorrect;

    public override void _Ready() {
        texture = GetNode<TextureRect>("Texture");
        Connect("pressed", this, nameof(OnClick));
    }

    public void SetupQuestionButton(MapElement mapElement, bool correct) {
        texture.Texture = mapElement.GetFaceTexture();
        isCorrect = correct;
        // White resets the colour left by MarkButtonWithColor in the previous round.
        SelfModulate = Colors.White;
    }

    public bool IsCorrectButton() {
        return isCorrect;
    }

    public void MarkButtonWithColor() {
        SelfModulate = isCorrect ? Colors.Green : Colors.Red;
    }

    private void OnClick() {
        EmitSignal(nameof(QuestionButtonClickedSignal), this);
    }
}
