/*
 * Holds what every catalogue entry shares: a fixed id, an untranslated name, region bits, quiz
 * flag bits, a background type and a list of ids treated as the same place. IsInRegion and
 * IsFlagSet test the bit fields, and the manager's id queries combine both. The virtual sound and
 * greeting methods return empty or false unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using Godot;

// Basic class to hold the place definitions used in the game
public class PlaceDefinition
{
    private readonly int placeId;
    private readonly string placeNameTr = "";   // Name getter gets a translated name
    protected long regionFlags;
    private BackgroundType backgroundType = BackgroundType.Grass;
    private List<int> similarPlaces = new List<int>();
    protected long quizFlags;

    public PlaceDefinition(int id, string name, long regions)
    {
        placeId = id;
        placeNameTr = name;
        regionFlags = regions;
        // Bit 0 starts set, meaning usable; DontUseInGame clears it.
        quizFlags = 1L;
    }

    public int GetId()
    {
        return placeId;
    }

    public string GetName()
    {
        // Translates on every call, whereas file names use the untranslated name.
        return TranslationServer.Translate(placeNameTr);
    }

    public long GetRegionFlags()
    {
        return regionFlags;
    }

    public bool IsInRegion(long regions)
    {
        return (regionFlags & regions) != 0;
    }

    public long GetPlaceFlags()
    {
        return quizFlags;
    }

    public bool IsFlagSet(long flag)
    {
        // Every bit of flag must be set. With quizFlags 1, IsFlagSet(1) is true and IsFlagSet(3)
        // is false.
        return (quizFlags & flag) == flag;
    }

    // Unusable flag (bit 0)
    public void DontUseInGame()
    {
        quizFlags &= ~1u;
    }

    // Convert the name to a file name with the given extension
    public string GetNameAsFileName(string ext)
    {
        return StringUtils.ConvertToFileName(placeNameTr, ext);
    }

    public virtual string GetSoundFileName()
    {
        return "";
    }

    public virtual string GetGreetingText()
    {
        return "";
    }

    public virtual string GetGreetingImage()
    {
        return "";
    }

    public virtual bool HasGreetingSound()
    {
        return false;
    }

    public void AddSimilarPlace(int id)
    {
        similarPlaces.Add(id);
    }

    public List<int> GetSimilarPlaces()
    {
        return similarPlaces;
    }

    public void SetBackgroundType(BackgroundType bt)
    {
        backgroundType = bt;
    }

    public BackgroundType GetBackgroundType()
    {
        return backgroundType;
    }

    public bool IsPlaceEqual(PlaceDefinition other)
    {
        if (other == null)
        {
            return false;
        }

        if (other == this)
        {
            return true;
        }

        // Compares ids against the similar list only, so a different object with the same id
        // counts as equal only if that id was added as similar.
        return similarPlaces.Contains(other.placeId);
    }
}
