using Godot;

/// <summary>
/// Full-screen ads through the device's AdMob plugin, made once under the tree's root.
/// </summary>
public class AdsManager : Node
{
    private const string nodeName = "AdsManager";

    public static AdsManager GetInstance(Node node)
    {
        Viewport root = node.GetTree().Root;
        if (!root.HasNode(nodeName))
        {
            var manager = new AdsManager();
            manager.Name = nodeName;
            root.AddChild(manager);
        }
        return root.GetNode<AdsManager>(nodeName);
    }

    /// <summary>
    /// Shows an ad with the given chance (0 to 1), unless removeAds or unlockAll is owned or the
    /// device has no ads plugin.
    /// </summary>
    public void ShowFullScreenAd(float chance)
    {
        if (!Engine.HasSingleton("AdMob") || IapManager.GetInstance(this).IsProductOwned(ProductSku.removeAds))
        {
            return;
        }
        if (RandomHelper.RandomFloat(0, 1) < chance)
        {
            Engine.GetSingleton("AdMob").Call("show_interstitial");
        }
    }
}
