/*
 * Game kind ids. GameModeManager has modes, and GameTypeWrapper has wrappers, only for 1, 2, 3 and
 * 6.
 */
using Godot;

public class GameType {
    public const uint memory = 1;
	public const uint itemMatching = 2;
    public const uint shapeMatching = 3;
    public const uint puzzle = 4;
    public const uint coloring = 5;
    public const uint findOnMap = 6;
	public const uint travel = 7;
	public const uint differences = 8;
}
