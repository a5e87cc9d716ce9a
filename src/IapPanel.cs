/*
 * Shows one in-app product as a panel with a purchase button, or a purchased label once bought,
 * and starts the purchase when the button is pressed. SetupIapPanel must run before the button is
 * pressed or visibility is updated, because both use the stored product SKU.
 */
using Godot;

public class IapPanel : Panel
{
    private IapManager iapManager;
    private ProductSku productSku;
    private StandardButton purchaseButton;
    private Label purchasedLabel;

    public override void _Ready()
    {
        iapManager = IapManager.GetInstance(this);

        purchaseButton = GetNode<StandardButton>("Button");
        purchaseButton.Connect("pressed", this, nameof(PurchaseProduct));
        purchasedLabel = GetNode<Label>("PurchasedLabel");
    }

    public void SetupIapPanel(ProductSku sku, string name)
    {
        productSku = sku;
        GetNode<Label>("Label").Text = name;
    }

    private void PurchaseProduct()
    {
        iapManager.Purchase(productSku);
    }

    public bool UpdateVisibilityIfNeeded(bool allPurchased)
    {
        IapProduct iapProduct = iapManager.GetIapProduct(productSku);
        // A true allPurchased marks this panel as bought regardless of the product's own state.
        bool isPurchased = allPurchased || iapProduct.IsPurchased();
        UpdateVisibilityOrPrice(isPurchased, iapProduct.GetPrice());
        return isPurchased;
    }

    private void UpdateVisibilityOrPrice(bool isPurchased, string price)
    {
        purchaseButton.Visible = !isPurchased;
        purchasedLabel.Visible = isPurchased;

        // The button text is rewritten only when the price string differs from what it already
        // shows.
        if (!isPurchased && purchaseButton.GetLabelText() != price)
        {
            purchaseButton.SetLabelText(price);
        }
    }
}
