// A mode has an id. Decoded, the id is a series of bits.
public class GameMode
{
    private static readonly int gameTypeSize = 6;
    private static readonly int quizElementSize = 6;
    private static readonly int regionFlagSize = 24;
    private static readonly int quizFlagSize = 28;

    /// <summary>
    /// 64 - 6 = 58, so the game type fills the top six bits.
    /// </summary>
    private static readonly int gameTypeShift = 64 - gameTypeSize;                          // type is shifted to the end
    private static readonly int quizElementShift = gameTypeShift - quizElementSize;         // quiz element shifted after GAME_TYPE
    /// <summary>
    /// 52 - 24 = 28, leaving exactly the 28 low bits for quiz flags.
    /// </summary>
    private static readonly int regionFlagShift = quizElementShift - regionFlagSize;        // Region flag after quiz element
    private static readonly int gameTypeMask = (1 << gameTypeSize) - 1;
    private static readonly int quizElementMask = (1 << quizElementSize) - 1;
    private static readonly int regionFlagMask = (1 << regionFlagSize) - 1;
    /// <summary>
    /// Computed in int: 1 &lt;&lt; 28 minus 1 is 268435455. All masks fit in int, which
    /// sign-extends safely to long as they are positive.
    /// </summary>
    private static readonly int quizFlagMask = (1 << quizFlagSize) - 1;

    private long modeId;

    // Create a gameMode from an existing game mode id
    public GameMode(long id)
    {
        modeId = id;
    }

    // Create a new gameMode with the given flags
    public GameMode(uint gameType, uint quizElement, uint regionFlags, uint quizFlags = 1)
    {
        // Values are not masked before shifting, so a gameType above 63 loses its high bits past
        // bit 63, and a quizElement, region or quiz flag value wider than its field spills into
        // the neighbouring field. Example: gameType 1, quizElement 2, regions 3, flags 1 give
        // (1<<58)|(2<<52)|(3<<28)|1.
        modeId = ((long)gameType << gameTypeShift) | ((long)quizElement << quizElementShift) | ((long)regionFlags << regionFlagShift) | quizFlags;
    }

    public long GetModeId()
    {
        return modeId;
    }

    // Get the current game type
    public uint GetGameType()
    {
        // The arithmetic right shift copies a set sign bit downward, and the mask removes those
        // copies.
        return (uint)((modeId >> gameTypeShift) & gameTypeMask);
    }

    // Get the current quiz element
    public uint GetQuizElement()
    {
        return (uint)((modeId >> quizElementShift) & quizElementMask);
    }

    // Get the current region flags
    public uint GetRegionFlag()
    {
        return (uint)((modeId >> regionFlagShift) & regionFlagMask);
    }

    // Get the current quiz flags
    public uint GetQuizFlag()
    {
        return (uint)(modeId & quizFlagMask);
    }
}
