/// <summary>
/// Selects what a quiz covers: countries, flags, famous places, animals, foods, or all of them.
/// </summary>
public enum QuizElementEnum
{
    all,
    country,
    flag,
    famousPlace,
    animal,
    food
}
