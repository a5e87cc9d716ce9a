/*
 * Groups the level buttons for the quiz element set in the editor. GameChooseScene finds the
 * container by that value, then looks up buttons by region flag, getting the first match or null.
 */
using Godot;

public class LevelButtonContainer : Control
{
    [Export]
    public QuizElementEnum quizElement;

    public override void _Ready()
    {
    }

    public LevelButton GetLevelButton(uint regionFlag)
    {
        foreach (object node in GetChildren())
        {
            if (node is LevelButton button)
            {
                if (button.regionFlag == (RegionFlagEnum)regionFlag)
                {
                    return button;
                }
            }
        }
        return null;
    }

    public void HideAllButtons()
    {
        foreach (object node in GetChildren())
        {
            if (node is LevelButton button)
            {
                button.Visible = false;
            }
        }
    }
}
