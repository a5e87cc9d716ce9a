/// <summary>
/// Gives each of seven regions its own bit, so regions combine with bitwise OR; world sets all
/// seven bits (127), and empty sets none.
/// </summary>
public enum RegionFlagEnum
{
    empty            = 0b00000000,
    europe           = 0b00000001,
    asia             = 0b00000010,
    africa           = 0b00000100,
    americaNorth     = 0b00001000,
    americaSouth     = 0b00010000,
    oceania          = 0b00100000,
    antarctica       = 0b01000000,
    world            = 0b01111111,
}
