/// <summary>
/// Identifies each food by a number: the twenty named foods run from 0 to 19, and Unspecified sits
/// apart at 999.
/// </summary>
public enum FoodId
{
    Banana,
    Bratwurst,
    Burger,
    Churros,
    Croissant,
    Dates,
    Dumplings,
    FishAndChips,
    FrenchFries,
    Macaron,
    MapleSyrup,
    Marshmallow,
    Nachos,
    Pizza,
    Pretzel,
    Spaghetti,
    SpringRolls,
    Steak,
    Sushi,
    Tacos,
    Unspecified = 999,
}
