using Godot;

/// <summary>
/// The parents' check: a multiplication question with three answers. The right answer hides the
/// panel and emits ParentProtectionPassedOkSignal; a wrong one asks a new question.
/// </summary>
public class ProtectionPanel : Panel
{
    [Signal]
    public delegate void ParentProtectionPassedOkSignal();

    private Label questionLabel;
    private StandardButton[] answerButtons = new StandardButton[3];
    /// <summary>
    /// The number on each answer button, in button order.
    /// </summary>
    private int[] answers = new int[3];
    private int correctAnswer;

    public override void _Ready()
    {
        questionLabel = GetNode<Label>("QuestionLabel");
        for (int i = 0; i < answerButtons.Length; i++)
        {
            answerButtons[i] = GetNode<StandardButton>("AnswerButton" + (i + 1));
            // Binds the button's index, so one handler serves all three.
            answerButtons[i].Connect("pressed", this, nameof(OnAnswerPressed), new Godot.Collections.Array { i });
        }
    }

    public void OpenPanel()
    {
        Visible = true;
        AskNewQuestion();
    }

    /// <summary>
    /// Shows "a × b = ?" and puts the product and two other, different products on the buttons
    /// in a random order.
    /// </summary>
    private void AskNewQuestion()
    {
        int a = RandomFactor();
        int b = RandomFactor();
        correctAnswer = a * b;
        questionLabel.Text = a + " × " + b + " = ?";

        int wrongAnswer1 = RandomProductOtherThan(correctAnswer, correctAnswer);
        int wrongAnswer2 = RandomProductOtherThan(correctAnswer, wrongAnswer1);
        answers = RandomHelper.GetRandomizedIds(new int[] { correctAnswer, wrongAnswer1, wrongAnswer2 });
        for (int i = 0; i < answerButtons.Length; i++)
        {
            answerButtons[i].SetLabelText(answers[i].ToString());
        }
    }

    private int RandomProductOtherThan(int first, int second)
    {
        int product;
        do
        {
            product = RandomFactor() * RandomFactor();
        }
        while (product == first || product == second);
        return product;
    }

    private int RandomFactor()
    {
        // RandomInt drops the fraction, so 2 to 10 gives a factor from 2 to 9.
        return RandomHelper.RandomInt(2, 10);
    }

    private void OnAnswerPressed(int index)
    {
        if (answers[index] != correctAnswer)
        {
            AskNewQuestion();
            return;
        }
        Visible = false;
        EmitSignal(nameof(ParentProtectionPassedOkSignal));
    }
}
