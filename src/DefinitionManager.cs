/*
 * Builds and stores the game's fixed catalogue of countries, famous places, animals and foods in
 * static arrays, then answers lookups by id and by region. InitializeDefinitions fills the country
 * and famous-place arrays together, because each famous place is created inside the initializer of
 * its continent, and then fills animals and foods. Every entry's id equals its array index, so the
 * Get...Definition methods index directly and return null for slots not yet filled. The
 * Get...DefinitionIds methods all go through GetIds, which filters one array by region bits and
 * the usable flag and writes into one shared set.
 */
using System;
using System.Collections.Generic;

public class DefinitionManager
{
    /// <summary>
    /// Capacity of the countries array. The six continent initializers create exactly 69 entries
    /// (11, 15, 17, 10, 9 and 7), so adding a country means raising this number; otherwise the
    /// write past index 68 throws IndexOutOfRangeException.
    /// </summary>
    private static readonly int countriesCount = 69;
    /// <summary>
    /// Slots for famous places, indexed by the FamousPlaceId value cast to int. The continent
    /// initializers create 32 places, and an id that casts to 32 or more throws on assignment.
    /// </summary>
    private static readonly int famousPlacesCount = 32;
    /// <summary>
    /// 39 animal entries, counting Elephant twice (ids 6 and 7).
    /// </summary>
    private static readonly int animalsCount = 39;
    /// <summary>
    /// Matches the 20 foods created in InitializeFoodsDefinitions.
    /// </summary>
    private static readonly int foodsCount = 20;

    /// <summary>
    /// Each array holds one instance per entry for the whole program, and its slots stay null until
    /// the matching initializer fills them.
    /// </summary>
    private static CountryDefinition[] countries = new CountryDefinition[countriesCount];
    private static FamousPlaceDefinition[] famousPlaces = new FamousPlaceDefinition[famousPlacesCount];
    private static AnimalDefinition[] animals = new AnimalDefinition[animalsCount];
    private static FoodDefinition[] foods = new FoodDefinition[foodsCount];

    /// <summary>
    /// A single result set is reused by every GetIds call: it is cleared, refilled and returned
    /// itself. A set obtained from one Get...DefinitionIds call therefore changes on the next such
    /// call unless the caller copies it.
    /// </summary>
    private static HashSet<int> definitionIds = new HashSet<int>();

    /// <summary>
    /// A running counter shared by the six continent initializers, so each continues numbering
    /// where the previous one stopped: Europe 0–10, Asia 11–25, Africa 26–42, North America 43–52,
    /// South America 53–61, Oceania 62–68. It is never reset here.
    /// </summary>
    private static int countryId = 0;

    public static CountryDefinition GetCountryDefinition(int id)
    {
        // The id is the array index, so an id outside 0–68 throws IndexOutOfRangeException, and
        // any id returns null before initialization.
        return countries[id];
    }

    public static FamousPlaceDefinition GetFamousPlaceDefinition(int id)
    {
        // Famous place ids are FamousPlaceId values cast to int, the same index InitFamousPlace
        // stored them at.
        return famousPlaces[id];
    }

    public static AnimalDefinition GetAnimalDefinition(int id)
    {
        return animals[id];
    }

    public static FoodDefinition GetFoodDefinition(int id)
    {
        return foods[id];
    }

    public static HashSet<int> GetCountryDefinitionIds(long regionFlag, bool includeSimilar)
    {
        // regionFlag may combine continent bits. For example, 1 | 2 = 3 returns the countries of
        // Europe and Asia, and countries marked DontUseInGame are left out.
        return GetIds<CountryDefinition>(countries, regionFlag, includeSimilar);
    }

    public static HashSet<int> GetFamousPlaceDefinitionIds(long regionFlag, bool includeSimilar)
    {
        // Famous places are selected by their own region flags, which usually come from their
        // country. The Kremlin is the exception: it is filed under 1 although Russia carries 2.
        return GetIds<FamousPlaceDefinition>(famousPlaces, regionFlag, includeSimilar);
    }

    public static HashSet<int> GetAnimalDefinitionIds(long regionFlag, bool includeSimilar)
    {
        // With includeSimilar false, only one of the two Elephant entries can appear when both
        // their regions are requested.
        return GetIds<AnimalDefinition>(animals, regionFlag, includeSimilar);
    }

    public static HashSet<int> GetFoodDefinitionIds(long regionFlag, bool includeSimilar)
    {
        return GetIds<FoodDefinition>(foods, regionFlag, includeSimilar);
    }

    // Initialize all definitions of the game
    public static void InitializeDefinitions()
    {
        // Countries run first and also create the famous places, since each famous place is built
        // from a country object already in its slot. Animals and foods depend on neither.
        InitializeCountryDefinitions();
        InitializeAnimalsDefinitions();
        InitializeFoodsDefinitions();
    }

    private static void InitializeCountryDefinitions()
    {
        // This call order fixes the country ids. Reordering the continents, or inserting a country
        // anywhere, shifts the id of every later country.
        InitializeEuropeDefinitions();
        InitializeAsiaDefinitions();
        InitializeAfricaDefinitions();
        InitializeAmericaNorthDefinitions();
        InitializeAmericaSouthDefinitions();
        InitializeOceaniaDefinitions();
    }

    /// <summary>
    /// Three overloads build a famous place. With a country, its region comes from that country.
    /// With a country and a region, the given region is used. With a region only, the place has no
    /// country. The two overloads that return the definition let callers chain setters such as
    /// DontUseInGame or SetBackgroundType.
    /// </summary>
    private static FamousPlaceDefinition InitFamousPlace(FamousPlaceId id, string name, CountryDefinition country)
    {
        famousPlaces[(int)id] = new FamousPlaceDefinition((int)id, name, country);
        return famousPlaces[(int)id];
    }

    /// <summary>
    /// Returns nothing, so no setter can be chained after this overload.
    /// </summary>
    private static void InitFamousPlace(FamousPlaceId id, string name, CountryDefinition country, long regionFlag)
    {
        famousPlaces[(int)id] = new FamousPlaceDefinition((int)id, name, country, regionFlag);
    }

    private static FamousPlaceDefinition InitFamousPlace(FamousPlaceId id, string name, long regionFlag)
    {
        famousPlaces[(int)id] = new FamousPlaceDefinition((int)id, name, regionFlag);
        return famousPlaces[(int)id];
    }

    private static void InitializeEuropeDefinitions()
    {
        // Region bits used throughout: Europe 1, Asia 2, Africa 4, North America 8, South America
        // 16, Oceania 32. Each continent has its own bit, so they can be ORed together in a query.
        long region = 1L;

        // Each country follows the same steps: construct it at the current countryId, set a
        // greeting text or a greeting image, then increment. The increment must come after any
        // InitFamousPlace call, because those calls read countries[countryId].
        countries[countryId] = new CountryDefinition(countryId, "Germany", region);
        countries[countryId].SetGreetingText("Hallo");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "France", region);
        countries[countryId].SetGreetingText("Bonjour");
        InitFamousPlace(FamousPlaceId.EiffelTower, "Eiffel Tower", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "United Kingdom", region);
        countries[countryId].SetGreetingText("Hello");
        InitFamousPlace(FamousPlaceId.BigBen, "Big Ben", countries[countryId]);
        // DontUseInGame here affects only Stonehenge, not the United Kingdom, because each
        // definition keeps its own quiz flags.
        InitFamousPlace(FamousPlaceId.Stonehenge, "Stonehenge", countries[countryId]).DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Spain", region);
        countries[countryId].SetGreetingText("Hola");
		InitFamousPlace(FamousPlaceId.SagradaFamilia, "Sagrada Familia", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Italy", region);
        countries[countryId].SetGreetingText("Ciao");
        InitFamousPlace(FamousPlaceId.LeaningTowerOfPisa, "Leaning Tower of Pisa", countries[countryId]);
        // SetBackgroundType replaces the Grass default set in PlaceDefinition.
        InitFamousPlace(FamousPlaceId.Colosseum, "Colosseum", countries[countryId]).SetBackgroundType(BackgroundType.Sand);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Poland", region);
        countries[countryId].SetGreetingText("Cześć");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Ukraine", region);
        countries[countryId].SetGreetingImage("ukraine.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Greece", region);
        countries[countryId].SetGreetingImage("greece.png");
        InitFamousPlace(FamousPlaceId.Acropolis, "Acropolis", countries[countryId]).SetBackgroundType(BackgroundType.Sand);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Norway", region);
        countries[countryId].SetGreetingText("Hallo");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Sweden", region);
        countries[countryId].SetGreetingText("Hallå");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Finland", region);
        countries[countryId].SetGreetingText("Hei");
        countryId++;
    }

    private static void InitializeAsiaDefinitions()
    {
        long region = 2L;

        countries[countryId] = new CountryDefinition(countryId, "Russia", region);
        countries[countryId].SetGreetingImage("russia.png");
        // Uses the overload with an explicit region. The Kremlin keeps Russia as its country but
        // is stored with region 1, so GetFamousPlaceDefinitionIds returns it for Europe and not
        // for Asia.
        InitFamousPlace(FamousPlaceId.Kremlin, "Kremlin", countries[countryId], 1L);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Kazakhstan", region);
        countries[countryId].SetGreetingImage("kazakhstan.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Mongolia", region);
        countries[countryId].SetGreetingImage("mongolia.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Turkey", region);
        countries[countryId].SetGreetingText("Merhaba");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Saudi Arabia", region);
        countries[countryId].SetGreetingImage("arabic.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Iran", region);
        countries[countryId].SetGreetingImage("iran.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "India", region);
        countries[countryId].SetGreetingImage("india.png");
        InitFamousPlace(FamousPlaceId.TajMahal, "Taj Mahal", countries[countryId]).SetBackgroundType(BackgroundType.Sand);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "China", region);
        countries[countryId].SetGreetingImage("china.png");
        InitFamousPlace(FamousPlaceId.GreatWallOfChina, "Great Wall of China", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Japan", region);
        countries[countryId].SetGreetingImage("japan.png");
        InitFamousPlace(FamousPlaceId.SensoJi, "Senso ji", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Indonesia", region);
        countries[countryId].SetGreetingText("Halo");
        InitFamousPlace(FamousPlaceId.Borobudur, "Borobudur", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Malaysia", region);
        // Marked unusable: the country keeps its id and slot, but GetIds skips it because bit 0 of
        // its quiz flags is cleared.
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Nepal", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "South Korea", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Cocos Islands", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Sri Lanka", region);
        countries[countryId].DontUseInGame();
        countryId++;

        // These three places have no country, so HasCountry returns false, and carry only the Asia
        // region. They do not touch countryId.
        InitFamousPlace(FamousPlaceId.AngkorWat, "Angkor Wat", region);
        InitFamousPlace(FamousPlaceId.BurjKhalifa, "Burj Khalifa", region).SetBackgroundType(BackgroundType.Sand);
        InitFamousPlace(FamousPlaceId.Petra, "Petra", region).SetBackgroundType(BackgroundType.Sand);
    }

    private static void InitializeAfricaDefinitions()
    {
        long region = 4L;

        countries[countryId] = new CountryDefinition(countryId, "Algeria", region);
        countries[countryId].SetGreetingImage("arabic.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Libya", region);
        countries[countryId].SetGreetingImage("arabic.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Egypt", region);
        countries[countryId].SetGreetingImage("arabic.png");
        InitFamousPlace(FamousPlaceId.Pyramids, "Pyramids", countries[countryId]).SetBackgroundType(BackgroundType.Sand);
        InitFamousPlace(FamousPlaceId.GreatSphinx, "Great Sphinx", countries[countryId]).SetBackgroundType(BackgroundType.Sand);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Nigeria", region);
        countries[countryId].SetGreetingText("Hello");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Sudan", region);
        countries[countryId].SetGreetingImage("arabic.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Ethiopia", region);
        countries[countryId].SetGreetingImage("ethiopia.png");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Democratic Republic of the Congo", region);
        countries[countryId].SetGreetingText("Bonjour");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Kenya", region);
        countries[countryId].SetGreetingText("Habari");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Tanzania", region);
        countries[countryId].SetGreetingText("Habari");
        InitFamousPlace(FamousPlaceId.MountKilimanjaro, "Mount Kilimanjaro", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Madagascar", region);
        countries[countryId].SetGreetingText("Salama");
        // Madagascar is the only country in this catalogue that turns its greeting sound off.
        countries[countryId].SetHasGreetingSound(false);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "South Africa", region);
        countries[countryId].SetGreetingText("Hallo");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Seychelles", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Namibia", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Zimbabwe", region);
        countries[countryId].DontUseInGame();
        // Victoria Falls stays usable even though Zimbabwe is marked DontUseInGame, because the
        // flag is kept per definition. Its region is Zimbabwe's, 4.
        InitFamousPlace(FamousPlaceId.VictoriaFalls, "Victoria Falls", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Eswatini", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Central African Republic", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "South Sudan", region);
        countries[countryId].DontUseInGame();
        countryId++;
    }

    private static void InitializeAmericaNorthDefinitions()
    {
        long region = 8L;

        countries[countryId] = new CountryDefinition(countryId, "Canada", region);
        countries[countryId].SetGreetingText("Hello");
        InitFamousPlace(FamousPlaceId.CnTower, "CN Tower", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "United States", region);
        countries[countryId].SetGreetingText("Hello");
        InitFamousPlace(FamousPlaceId.StatueOfLiberty, "Statue of Liberty", countries[countryId]);
        InitFamousPlace(FamousPlaceId.GoldenGateBridge, "Golden Gate Bridge", countries[countryId]);
        InitFamousPlace(FamousPlaceId.GrandCanyon, "Grand Canyon", countries[countryId]);
        InitFamousPlace(FamousPlaceId.MagicKingdom, "Magic Kingdom", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Greenland", region);
        countries[countryId].SetGreetingText("Hej");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Mexico", region);
        countries[countryId].SetGreetingText("Hola");
        InitFamousPlace(FamousPlaceId.ChichenItza, "Chichen Itza", countries[countryId]);
        countryId++;

        // Every country from here to the end of this method is marked DontUseInGame, leaving
        // Canada, the United States, Greenland and Mexico as the usable countries for region 8.
        countries[countryId] = new CountryDefinition(countryId, "Saint Pierre and Miquelon", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Jamaica", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Antigua and Barbuda", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Saint Kitts and Nevis", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Dominica", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Grenada", region);
        countries[countryId].DontUseInGame();
        countryId++;
    }

    private static void InitializeAmericaSouthDefinitions()
    {
        long region = 16L;

        countries[countryId] = new CountryDefinition(countryId, "Colombia", region);
        countries[countryId].SetGreetingText("Hola");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Venezuela", region);
        countries[countryId].SetGreetingText("Hola");
        InitFamousPlace(FamousPlaceId.AngelFalls, "Angel Falls", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Bolivia", region);
        countries[countryId].SetGreetingText("Hola");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Peru", region);
        countries[countryId].SetGreetingText("Hola");
        InitFamousPlace(FamousPlaceId.MachuPicchu, "Machu Picchu", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Brazil", region);
        countries[countryId].SetGreetingText("Olá");
        InitFamousPlace(FamousPlaceId.ChristTheRedeemer, "Christ the Redeemer", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Chile", region);
        countries[countryId].SetGreetingText("Hola");
        InitFamousPlace(FamousPlaceId.Moai, "Moai", countries[countryId]);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Argentina", region);
        countries[countryId].SetGreetingText("Hola");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Guyana", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Ecuador", region);
        countries[countryId].DontUseInGame();
        countryId++;
    }

    private static void InitializeOceaniaDefinitions()
    {
        long region = 32L;

        countries[countryId] = new CountryDefinition(countryId, "Australia", region);
        countries[countryId].SetGreetingText("Hello");
        InitFamousPlace(FamousPlaceId.SydneyOperaHouse, "Sydney Opera House", countries[countryId]);
        InitFamousPlace(FamousPlaceId.GreatBarrierReef, "Great Barrier Reef", countries[countryId]).SetBackgroundType(BackgroundType.Solid);
        InitFamousPlace(FamousPlaceId.Uluru, "Uluru", countries[countryId]).SetBackgroundType(BackgroundType.Sand);
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "New Zealand", region);
        countries[countryId].SetGreetingText("Hello");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Papua New Guinea", region);
        countries[countryId].SetGreetingText("Hello");
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "New Caledonia", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Kiribati", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Vanuatu", region);
        countries[countryId].DontUseInGame();
        countryId++;

        countries[countryId] = new CountryDefinition(countryId, "Solomon Islands", region);
        countries[countryId].DontUseInGame();
        countryId++;
    }

    private static void InitializeAnimalsDefinitions()
    {
        // Animals are numbered from 0 independently of countryId, and the local region constants
        // repeat the values used for countries.
        int animalId = 0;
        long europe = 1L;
        long asia = 2L;
        long africa = 4L;
        long americaNorth = 8L;
        long americaSouth = 16L;
        long oceania = 32L;

        animals[animalId] = new AnimalDefinition(animalId, "Bear", asia);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Giraffe", africa);
        animals[animalId].SetBackgroundType(BackgroundType.Sand);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Kangaroo", oceania);
        animals[animalId].SetBackgroundType(BackgroundType.Sand);
        animalId++;

        // 64 lies outside the six continent bits, so Penguin (and Whale below) match only a
        // regionFlag that includes 64, never a single continent.
        animals[animalId] = new AnimalDefinition(animalId, "Penguin", 64L);
        animals[animalId].SetBackgroundType(BackgroundType.Ice);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Rhinoceros", asia);
        animals[animalId].SetBackgroundType(BackgroundType.Sand);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Camel", asia);
        animals[animalId].SetBackgroundType(BackgroundType.Sand);
        animalId++;

        // First part of Elephant (africa version)
        animals[animalId] = new AnimalDefinition(animalId, "Elephant", africa);
        // Adds the id of the next entry (7) before that entry exists. Only the int is stored, so
        // nothing is looked up yet. Together with the next entry, this makes each elephant similar
        // to the other.
        animals[animalId].AddSimilarPlace(animalId + 1);
        animalId++;

        // second part of Elephant
        animals[animalId] = new AnimalDefinition(animalId, "Elephant", asia);
        // Points back to id 6. In GetIds without similars, array order decides. For regionFlag 2 |
        // 4 = 6, id 6 is added first, and id 7 is then skipped because its similar list {6}
        // overlaps the set. For regionFlag 2 alone, id 6 fails the region test and id 7 is added.
        animals[animalId].AddSimilarPlace(animalId - 1);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Panda", asia);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Polar bear", americaNorth);
        animals[animalId].SetBackgroundType(BackgroundType.Ice);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Walrus", americaNorth);
        animals[animalId].SetBackgroundType(BackgroundType.Ice);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Dolphin", americaSouth);
        animals[animalId].SetBackgroundType(BackgroundType.Sea);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Octopus", asia);
        animals[animalId].SetBackgroundType(BackgroundType.Sea);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Fox", europe);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Kiwi", oceania);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Whale", 64L);
        animals[animalId].SetBackgroundType(BackgroundType.Sea);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Boar", europe);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Flamingo", americaSouth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Sheep", oceania);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Skunk", americaNorth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Stork", europe);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Wolf", europe);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Alligator", americaNorth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Cheetah", africa);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Lion", africa);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Zebra", africa);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Alpaca", americaSouth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Ant-eater", americaSouth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Hippo", africa);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Koala", oceania);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Sloth", americaSouth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Tasmanian devil", oceania);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Toucan", americaSouth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Bison", americaNorth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Orangutan", asia);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Beaver", americaNorth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Eagle", americaNorth);
        animals[animalId].SetBackgroundType(BackgroundType.Solid);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Moose", americaNorth);
        animalId++;

        animals[animalId] = new AnimalDefinition(animalId, "Tiger", asia);
        animalId++;
    }

    private static void InitializeFoodsDefinitions()
    {
        // Foods use only five of the region bits; none is assigned to Oceania (32).
        int foodId = 0;
        long europe = 1L;
        long asia = 2L;
        long africa = 4L;
        long americaNorth = 8L;
        long americaSouth = 16L;

        foods[foodId] = new FoodDefinition(foodId, "Banana", africa);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Bratwurst", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Burger", americaNorth);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Churros", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Croissant", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Dates", asia);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Dumplings", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Fish and chips", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "French fries", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Macaron", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Maple syrup", americaNorth);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Marshmallow", americaNorth);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Nachos", americaNorth);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Pizza", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Pretzel", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Spaghetti", europe);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Spring rolls", asia);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Steak", americaSouth);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Sushi", asia);
        foodId++;

        foods[foodId] = new FoodDefinition(foodId, "Tacos", americaNorth);
        foodId++;
    }

    private static HashSet<int> GetIds<T>(T[] definitions, long regionFlag, bool includeSimilar)
    {
        // Clearing first drops the previous call's result, since the same set object is returned
        // every time.
        definitionIds.Clear();
        foreach (T def in definitions)
        {
            // Null slots, such as entries not yet initialized, and any element that is not a
            // PlaceDefinition fail this cast and are skipped.
            var placeDef = def as PlaceDefinition;
            // Keeps entries that share at least one bit with regionFlag and whose bit 0 is still
            // set. A regionFlag of 0 matches nothing.
            if (placeDef != null && placeDef.IsInRegion(regionFlag) && placeDef.IsFlagSet(1L))
            {
                // The similar check only looks at ids added earlier in array order, so of two
                // mutually similar entries the first one that passes the filters wins. An empty
                // similar list never overlaps, so ordinary entries are always added.
                if (includeSimilar || !definitionIds.Overlaps(placeDef.GetSimilarPlaces()))
                {
                    definitionIds.Add(placeDef.GetId());
                }
            }
        }
        // Returns the shared field itself, not a copy.
        return definitionIds;
    }
}
