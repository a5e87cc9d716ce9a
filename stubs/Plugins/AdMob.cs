// Stand-in for the AdMob ads device plugin (engine singleton "AdMob"): counts the full-screen ads asked for, shows none.
using Godot;

public class AdMob : Godot.Object
{
    /// <summary>How many full-screen ads the game asked to show.</summary>
    public int FullScreenAdsShown { get; private set; }

    public void show_interstitial()
    {
        FullScreenAdsShown++;
    }
}
