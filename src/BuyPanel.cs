/*
 * Offers the removeAds subscription. ShowPanel makes the panel visible and fills the buy button's
 * label with the product price followed by the translated "MONTH". It also fills the description
 * with three translated feature lines, each marked with a check. The buy button starts a purchase
 * through IapManager, and the exit button only hides the panel; OnTimeout re-reads the price
 * without touching the feature text.
 */
using Godot;

public class BuyPanel : Panel {
    
    private IapManager iapManager;
    private TextureButton buyButton;
    private Label descriptionLabel;
    
    public override void _Ready() {
        iapManager = IapManager.GetInstance(this);
        GetNode<TextureButton>("Panel/ExitButton").Connect("pressed", this, nameof(CloseBuyPanel));
        buyButton = GetNode<TextureButton>("Panel/BuyButton");
        buyButton.Connect("pressed", this, nameof(OnBuyClick));
        descriptionLabel = GetNode<Label>("Panel/DescriptionLabel");
    }

    public void ShowPanel() {
        Visible = true;
        UpdatePrice();
        UpdateSubFeatures();
    }
    
    public void OnTimeout() {
        UpdatePrice();
    }
    
    private void OnBuyClick() {
        iapManager.Purchase(ProductSku.removeAds);
        // The panel hides as soon as Purchase is called; nothing here waits for the purchase
        // result.
        Visible = false;
    }
    
    private void UpdatePrice() {
        buyButton.GetNode<Label>("Label").Text = iapManager.GetIapProduct(ProductSku.removeAds).GetPrice() + " / " + TranslationServer.Translate("MONTH");;
    }
    
    private void UpdateSubFeatures() {
        descriptionLabel.Text =
            "✓ " + TranslationServer.Translate("REMOVE_ADS_SUB_FEATURE1") + "\n✓ " +
            TranslationServer.Translate("REMOVE_ADS_SUB_FEATURE2") + "\n✓ " +
            TranslationServer.Translate("REMOVE_ADS_SUB_FEATURE3");
    }

    private void CloseBuyPanel() {
        Visible = false;
    }
}
