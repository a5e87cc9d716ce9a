/// <summary>
/// Lists the background kinds: solid, grass, sand, flag pole, sea and ice.
/// </summary>
public enum BackgroundType
{
    Solid,

    Grass,

    Sand,

    FlagPole,

    Sea,

    Ice,
}
