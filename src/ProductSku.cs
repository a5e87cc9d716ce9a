/// <summary>
/// Names the purchasable products: ad removal, unlocks for single content groups, and unlock all.
/// </summary>
public enum ProductSku
{
    removeAds,
    unlockFoods,
    unlockFamousPlaces,
    unlockColoring,
    unlockAll,
    unlockDifferences
}
