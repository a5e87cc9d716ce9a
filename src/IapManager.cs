using Godot;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The platform's store, made once under the tree's root, with the products it sells and the
/// content rules that follow from them. Purchase flags are cached in an encrypted file keyed to
/// the device.
/// </summary>
public abstract class IapManager : Node
{
	private const string nodeName = "IapManager";

	/// <summary>
	/// Store id -> product; filled by each platform's SetupIapProducts.
	/// </summary>
	protected Dictionary<string, IapProduct> iapProducts = new Dictionary<string, IapProduct>();
	protected ConfigFile iapCachefile = new ConfigFile();
	protected string iapCachefilePath = "user://iap_cache.cfg";
	// Taken from the device, so a cache copied to another device does not load there.
	protected byte[] iapCacheFileKey = OS.GetUniqueId().SHA256Buffer();

	public static IapManager GetInstance(Node node)
	{
		Viewport root = node.GetTree().Root;
		if (!root.HasNode(nodeName))
		{
			IapManager manager;
			if (OS.GetName() == "iOS")
			{
				manager = new IapManagerIos();
			}
			else
			{
				manager = new IapManagerAndroid();
			}
			manager.Name = nodeName;
			// Added before InitIap, which looks up other autoloads by absolute path.
			root.AddChild(manager);
			manager.InitIap();
		}
		return root.GetNode<IapManager>(nodeName);
	}

	protected abstract void InitIap();

	public abstract void CheckPendingEvents();

	public abstract void RestorePurchases();

	public abstract void Purchase(ProductSku sku);

	/// <summary>
	/// Throws KeyNotFoundException for a product the platform does not sell.
	/// </summary>
	protected abstract string GetProductSkuName(ProductSku sku);

	protected void SetupIapProduct(string storeId, string price)
	{
		iapProducts[storeId] = new IapProduct(price, (bool)iapCachefile.GetValue("", storeId, false));
	}

	public IapProduct GetIapProduct(ProductSku sku)
	{
		return iapProducts[GetProductSkuName(sku)];
	}

	protected void SetAllProductsNotPurchased()
	{
		foreach (IapProduct product in iapProducts.Values)
		{
			product.SetPurchased(false);
		}
	}

	protected string[] GetSkuArrayFromDictionary(Dictionary<ProductSku, string> skus)
	{
		return skus.Values.ToArray();
	}

	/// <summary>
	/// Owned when the product itself or unlockAll is bought; a product the platform does not sell
	/// is never owned by itself.
	/// </summary>
	public bool IsProductOwned(ProductSku sku)
	{
		return (IsProductSold(sku) && GetIapProduct(sku).IsPurchased()) || GetIapProduct(ProductSku.unlockAll).IsPurchased();
	}

	public bool IsGameModePurchased(uint quizElement)
	{
		switch (quizElement)
		{
			case QuizElement.food:
				return IsContentUnlocked(ProductSku.unlockFoods);
			case QuizElement.famousPlace:
				return IsContentUnlocked(ProductSku.unlockFamousPlaces);
			default:
				return true;
		}
	}

	public bool IsPuzzleCategoryPurchased(string categoryName)
	{
		switch (categoryName)
		{
			case "foods":
				return IsContentUnlocked(ProductSku.unlockFoods);
			case "famousPlaces":
				return IsContentUnlocked(ProductSku.unlockFamousPlaces);
			default:
				return true;
		}
	}

	/// <summary>
	/// The first category, "world", is free.
	/// </summary>
	public bool IsColoringCategoryPurchased(string categoryName)
	{
		return categoryName == "world" || IsContentUnlocked(ProductSku.unlockColoring);
	}

	/// <summary>
	/// The first category, "animals", is free.
	/// </summary>
	public bool IsDifferencesCategoryPurchased(string categoryName)
	{
		return categoryName == "animals" || IsContentUnlocked(ProductSku.unlockDifferences);
	}

	/// <summary>
	/// Content behind a product the platform does not sell is not locked there.
	/// </summary>
	private bool IsContentUnlocked(ProductSku sku)
	{
		return !IsProductSold(sku) || IsProductOwned(sku);
	}

	public bool IsProductSold(ProductSku sku)
	{
		try
		{
			GetProductSkuName(sku);
			return true;
		}
		catch (KeyNotFoundException)
		{
			return false;
		}
	}
}
