// Food class
public class FoodDefinition : PlaceDefinition
{
    public FoodDefinition(int id, string name, long regions) :
        base(id, name, regions)
    {
        // Foods have no country. Use Flags instead
    }

    public override string GetSoundFileName()
    {
        return "foods/" + GetNameAsFileName(".mp3");
    }
}
