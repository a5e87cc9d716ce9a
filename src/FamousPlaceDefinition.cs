// Famous place definition. Also holds the country
public class FamousPlaceDefinition : PlaceDefinition
{
    protected CountryDefinition countryDefinition;

    /// <summary>
    /// The region bits are copied from the country at construction.
    /// </summary>
    public FamousPlaceDefinition(int id, string name, CountryDefinition country) :
        base(id, name, country.GetRegionFlags())
    {
        countryDefinition = country;
    }

    public FamousPlaceDefinition(int id, string name, long regionFlag) :
        base(id, name, regionFlag)
    {
        // Marks a region-only place; HasCountry then returns false.
        countryDefinition = null;
    }

    /// <summary>
    /// The given region replaces the country's, while the country is still kept.
    /// </summary>
    public FamousPlaceDefinition(int id, string name, CountryDefinition country, long regionFlag) :
        base(id, name, regionFlag)
    {
        countryDefinition = country;
    }

    public bool HasCountry()
    {
        return countryDefinition != null;
    }

    public int GetCountryId()
    {
        // Throws NullReferenceException for places built without a country, so check HasCountry
        // first.
        return countryDefinition.GetId();
    }

    public override string GetSoundFileName()
    {
        return "places/" + GetNameAsFileName(".mp3");
    }
}
