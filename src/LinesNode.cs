/*
 * Draws the matching lines: one live dashed line whose ends are set during a drag, plus every
 * saved matched line. All of them are redrawn in _Draw whenever Update is called.
 */
using Godot;
using System.Collections.Generic;

public class LinesNode : Node2D
{
    private Color lineColor = new Color(Colors.SandyBrown, 0.8f);
    private Vector2 currentLineStart;
    private Vector2 currentLineEnd;
    /// <summary>
    /// Keyed by a line's start point, so saving another line from the same point replaces the
    /// earlier one.
    /// </summary>
    private Godot.Collections.Dictionary<Vector2, Vector2> matchedLines = new Godot.Collections.Dictionary<Vector2, Vector2> { };

    public override void _Ready()
    {

    }
    public void ResetCurrentLine(Vector2 point)
    {
        currentLineStart = currentLineEnd = point;
    }

    public void SetCurrentLineEnd(Vector2 point)
    {
        currentLineEnd = point;
    }

    public void SaveMatchedLine(Vector2 p1, Vector2 p2)
    {
        matchedLines[p1] = p2;
    }

    public void ResetMatchedLines()
    {
        matchedLines.Clear();
        Update();
    }

    public override void _Draw()
    {
        base._Draw();
        float width = 10.0f;
        float dashLength = 20.0f;
        DrawDashedLine(currentLineStart, currentLineEnd, lineColor, width, dashLength, false, true);
        foreach (Vector2 p1 in matchedLines.Keys)
        {
            Vector2 p2 = matchedLines[p1];
            DrawDashedLine(p1, p2, lineColor, width, dashLength, false, true);
        }
    }

    private void DrawDashedLine(Vector2 from, Vector2 to, Color color, float width, float dashLength, bool capEnd = false, bool antialiased = false)
    {
        float length = (to - from).Length();
        Vector2 direction = (to - from).Normalized() * dashLength;

        // A zero-length line, as after a reset, also takes this branch.
        if (length < dashLength)
        { //not enough length for dash
            DrawLine(from, to, color, width, antialiased);
        }
        else
        {
            bool drawDash = true;
            Vector2 currentStart = from;
            // Example: a length of 100 with a dash of 20 gives 5 segments (drawn, gap, drawn, gap,
            // drawn), so 3 dashes. A fractional count such as 5.5 runs one more segment.
            float dashCount = length / dashLength;
            for (int i = 0; i < dashCount; i++)
            {
                Vector2 currentEnd = currentStart + direction;
                if (drawDash)
                {
                    DrawLine(currentStart, currentEnd, color, width, antialiased);
                }
                currentStart = currentEnd;
                drawDash = !drawDash;
            }
            if (capEnd)
            {
                // With capEnd, the last stretch is drawn from the final segment's end to the
                // target point.
                DrawLine(currentStart, to, color, width, antialiased);
            }
        }
    }
}
