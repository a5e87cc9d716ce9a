/*
 * Shows the parents' menu. It offers a language picker that applies and saves the choice, a
 * purchase panel for each product the store sells, a restore-purchases button, and two outside
 * links. A timer repeatedly asks the purchase manager for pending events and refreshes panel
 * visibility. The unlock-all panel's visibility is worked out first and then passed to every
 * panel.
 */
using Godot;

/// <summary>
/// Pairs a product with the translation key shown on its purchase panel.
/// </summary>
public class ProductDisplayInfo {
    public readonly string productName;
    public readonly ProductSku productSku;

    public ProductDisplayInfo(ProductSku sku, string name) {
        productSku = sku;
        productName = name;
    }
}

public class ForParentsMenu : BaseScene {
    private UserSettings userSettings = new UserSettings();
    private OptionButton languageButton;
    private IapManager iapManager;
    private VBoxContainer container;
    /// <summary>
    /// Panels are added to the container in this array's order.
    /// </summary>
    private ProductDisplayInfo[] productInfos = {
        new ProductDisplayInfo(ProductSku.unlockAll, "UNLOCK_ALL_TR"),
        new ProductDisplayInfo(ProductSku.removeAds, "REMOVE_ADS_TR"),
        new ProductDisplayInfo(ProductSku.unlockFoods, "UNLOCK_FOODS_TR"),
        new ProductDisplayInfo(ProductSku.unlockDifferences, "UNLOCK_DIFFERENCES_TR")
    };

    /// <summary>
    /// Kept apart from the other panels because its visibility result steers theirs.
    /// </summary>
    private IapPanel unlockAllPanel;
    
    public override void _Ready() {
        base._Ready();
        iapManager = IapManager.GetInstance(this);
        GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, "CloseScene");

        languageButton = GetNode<OptionButton>("GuiLayer/LanguageButton");
        languageButton.Connect("item_selected", this, "OnLanguageButtonClick");
        SetProperLanguageInButton();

        container = GetNode<VBoxContainer>("GuiLayer/ScrollContainer/VBoxContainer");

        GetNode<TextureButton>("GuiLayer/RefreshButton").Connect("pressed", this, "OnRefreshButtonClick");
        GetNode<TextureButton>("GuiLayer/RateAppButton").Connect("pressed", this, "OnRateAppClick");
        GetNode<TextureButton>("GuiLayer/PrivacyPolicyButton").Connect("pressed", this, "OnPrivacyPolicyClick");

        GetNode<Timer>("Timer").Connect("timeout", this, "OnTimeout");
        
        // Panels must exist before the visibility update, which reads unlockAllPanel.
        SetupProductsInScrollContainer();
        UpdateSubVisibilityIfNeeded();
    }

    private void SetupProductsInScrollContainer() {
        var scene = GD.Load<PackedScene>("res://classes/utils/IapPanel.tscn");
        foreach (var info in productInfos) {
            // A product the platform does not sell (removeAds on iOS) gets no panel.
            if (!iapManager.IsProductSold(info.productSku)) {
                continue;
            }
            var panel = scene.Instance() as IapPanel;
            container.AddChild(panel);
            panel.SetupIapPanel(info.productSku, info.productName);
            if (info.productSku == ProductSku.unlockAll) {
                unlockAllPanel = panel;
            }
        }
    }

    /// <summary>
    /// Selects the item whose id matches the current language. If none matches, the first item is
    /// shown.
    /// </summary>
    private void SetProperLanguageInButton() {
        var curLanguageId = LanguageManager.GetCurrentLanguageId();
        for (int i = 0; i < languageButton.GetItemCount(); i++) {
            if (languageButton.GetItemId(i) == curLanguageId) {
                languageButton.Selected = i;
                return;
            }
        }

        languageButton.Selected = 0;
    }

    private void OnLanguageButtonClick(int index) {
        // The item's id, not its position, is the language id that is applied and then written to
        // the settings file.
        int newLanguageId = languageButton.GetItemId(index);
        LanguageManager.ChangeLanguage(newLanguageId);
        userSettings.SetLanguageId(newLanguageId);
        userSettings.FlushToFile();
    }

    /// <summary>
    /// Called on each timer tick, so finished purchases show up in the panels without leaving the
    /// menu.
    /// </summary>
    public void OnTimeout() {
        iapManager.CheckPendingEvents();
        UpdateSubVisibilityIfNeeded();
    }

    /// <summary>
    /// The unlock-all panel is updated with false, and its result goes to every IapPanel in the
    /// container, the unlock-all panel included. Children that are not IapPanel are skipped by the
    /// as cast.
    /// </summary>
    private void UpdateSubVisibilityIfNeeded() {
        var unlockAllVisible = unlockAllPanel.UpdateVisibilityIfNeeded(false);
        
        foreach(Node node in container.GetChildren()) {
            var panel = node as IapPanel;
            panel?.UpdateVisibilityIfNeeded(unlockAllVisible);
        }
    }

    private void OnRefreshButtonClick() {
        iapManager.RestorePurchases();
    }
    
    private void OnRateAppClick() {
        OS.ShellOpen("https://play.google.com/store/apps/details?id=APP_ID_PLACEHOLDER");
    }

    private void OnPrivacyPolicyClick() {
        OS.ShellOpen("https://app-site.example/");
    }
}
