/*
 * Numeric ids of quiz content kinds used in GameModeManager's table, with all as 0.
 */
using Godot;

public class QuizElement {
    public const uint all = 0;
	public const uint country = 1;
	public const uint flag = 2;
    public const uint famousPlace = 3;
	public const uint animal = 4;
	public const uint food = 5;
}
