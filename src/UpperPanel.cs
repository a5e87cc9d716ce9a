/*
 * Holds a row of map-mode buttons, highlights only the pressed or requested one, and reports each
 * press as a signal carrying that button's quiz element value. Buttons are found by comparing each
 * child's quizElement, cast to uint, with the requested value.
 */
using Godot;
using System;

public class UpperPanel : Panel
{
    [Signal]
    public delegate void QeButtonPressedSignal(uint qe);
    
    private Control buttonConainer;

    public override void _Ready()
    {
        buttonConainer = GetNode<Control>("CenterContainer/HBoxContainer");
        // Each of the values 2, 1, 3, 4 and 5 must match a button in the container, because the
        // lookup's result is connected without a check.
        SetupQeButton(2) ;
        SetupQeButton(1) ;
        SetupQeButton(3) ;
        SetupQeButton(4);
        SetupQeButton(5);
    }
    
    /// <summary>
    /// Buttons whose quiz element is not in the list are hidden, and all others are shown.
    /// </summary>
    public void SetupQeButtons(Godot.Collections.Array<uint> qes)
    {
        foreach (var node in buttonConainer.GetChildren())
        {
            if (node is MapModeButton childButton)
            {
                childButton.Visible = qes.Contains((uint)childButton.quizElement);
            }
        }
    }

    public void ToogleSelection(uint qe)
    {
        var button = GetMapModeButton(qe);
        ToogleSelection(button);
    }

    private MapModeButton GetMapModeButton(uint qe)
    {
        foreach (var node in buttonConainer.GetChildren())
        {
            if (node is MapModeButton childButton && (uint)childButton.quizElement == qe)
            {
                return childButton;
            }
        }

        // Returns null when no child button carries that value.
        return null;
    }

    private void SetupQeButton(uint qe)
    {
        MapModeButton button = this.GetMapModeButton(qe);
        // The bound array is appended to the pressed callback's arguments, which gives
        // QeButtonPressed both the value and the button.
        button.Connect("pressed", this, nameof(QeButtonPressed), new Godot.Collections.Array
        {
            qe,
            button
        });
    }

    public void QeButtonPressed(uint qe, MapModeButton button)
    {
        ToogleSelection(button);
        EmitSignal("QeButtonPressedSignal", qe);
    }

    // Receives the button that should be selected, others will be unselected
    public void ToogleSelection(MapModeButton buttonToSelect)
    {
        foreach (var node in buttonConainer.GetChildren())
        {
            if (node is MapModeButton childButton)
            {
                childButton.ToggleSelection(false);
            }
        }
        buttonToSelect.ToggleSelection(true);
    }

    public void RunAnimation()
    {
        //SetTrans esta definindo o tipo da animacao
        //SetEase, ele define oo begin ou end da animacao
        CreateTween().SetTrans(Tween.TransitionType.Back).SetEase(Tween.EaseType.Out).TweenProperty(this, "rect_position", new Vector2(RectPosition.x, 0), 0.4f).SetDelay((float)0.4); 
    }
    
}
