using Godot;

/// <summary>
/// Mode flag constants; every entry in GameModeManager's table uses useInGame.
/// </summary>
public class QuizFlag {
    public const uint useInGame = 1;
}
