/// <summary>
/// Fixed map bounds centred on the origin. The derived width 2800 and height 1600 feed MapCamera's
/// maximum zoom.
/// </summary>
public class MapConfig {
    public static readonly float mapLeft = -1400;
    public static readonly float mapRight = 1400;
    public static readonly float mapTop = -800;
    public static readonly float mapBottom = 800;

    public static readonly float mapWidth = mapRight - mapLeft;
    public static readonly float mapHeight = mapBottom - mapTop;
}
