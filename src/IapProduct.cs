/*
 * Holds one product's display price text and purchase flag. The managers create each product with
 * a default price and its cached flag, then overwrite the price from store details and the flag
 * from purchase results.
 */
using Godot;

public class IapProduct
{
	private string price;
	private bool isPurchased;

	public IapProduct(string productPrice, bool isProductPurchased)
	{
		price = productPrice;
		isPurchased = isProductPurchased;
	}

	public string GetPrice()
	{
		return price;
	}

	public void UpdatePrice(string newPrice)
	{
		price = newPrice;
	}

	public bool IsPurchased()
	{
		return isPurchased;
	}

	public void SetPurchased(bool value)
	{
		isPurchased = value;
	}
}
