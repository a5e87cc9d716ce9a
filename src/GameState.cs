/// <summary>
/// Tracks a round's progress: waiting for an answer, answered, or finished.
/// </summary>
public enum GameState
{
    waitForAnswer,
    answered,
    finished
}
