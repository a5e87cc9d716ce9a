using Godot;

/// <summary>
/// Region bits, one per power of two. world is 127, the seven lower bits combined, so it includes
/// every region.
/// </summary>
public class RegionFlag {
    public const uint europe = 1;
	public const uint asia = 2;
	public const uint africa = 4;
	public const uint americaNorth = 8;
	public const uint americaSouth = 16;
    public const uint oceania = 32;
	public const uint antarctica = 64;

	public const uint world = 127;
}
