using Godot;
using Xunit;

public class SmokeTest : GameTest
{
    [Fact]
    public void Lighthouse()
    {
        var menu = Open<MainMenu>("MainMenu.tscn");
        menu.GetNode<LighthouseButton>("GuiLayer/Island/LighthouseButton").EmitSignal("pressed");
        Run(0.1f);
        Assert.Equal("res://classes/scenes/LighthouseMenu.tscn", CurrentScene);
        Assert.Contains("[sound] res://resources/sounds/click.mp3", Log);
    }
}
