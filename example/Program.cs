// The engine's part of the start: the device plugins an Android phone has, the autoloads, the main
// scene, and the main loop at 60 steps a simulated second for the seconds given (default 45).
using System;
using AndroidInAppPurchasesWithCSharp.GodotGooglePlayBilling;
using Godot;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0]) : 45;

        Engine.RegisterSingleton("GodotGooglePlayBilling", new GodotGooglePlayBilling());
        Engine.RegisterSingleton("AdMob", new AdMob());

        var tree = new SceneTree();
        tree.Root.AddChild(new GlobalAudioPlayer { Name = "GlobalAudioPlayer" });
        tree.Root.AddChild(new GooglePlayBilling { Name = "GooglePlayBilling" });
        tree.ChangeScene("res://classes/scenes/MainMenu.tscn");

        for (int step = 0; step < seconds * 60 && !tree.Quitting; step++)
        {
            if (step % 300 == 0)
            {
                Console.WriteLine("[time] " + step / 60 + " s");
            }
            tree.Step(1f / 60);
        }
        Console.WriteLine("Stopped after " + seconds + " simulated seconds.");
    }
}
