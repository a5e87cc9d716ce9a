/*
 * Main menu with one button per game. Memory and item matching go through OpenGameScene with their
 * game type, while four answers and differences load their scenes by path. The exit button closes
 * the scene.
 */
using Godot;
using Godot.Collections;

public class LighthouseMenu : BaseScene
{
    public override void _Ready()
    {
        base._Ready();
        TextureButton exitButton = GetNode<TextureButton>("GuiLayer/ExitButton");
        _ = exitButton.Connect("pressed", this, "CloseScene");

        TextureButton memoryButton = GetNode<TextureButton>("GuiLayer/MemoryButton");
        _ = memoryButton.Connect("pressed", this, "OnStartMemoryGame");


        Button fourAnswersButton = GetNode<Button>("GuiLayer/FourAnswersButton");
        _ = fourAnswersButton.Connect("pressed", this, "OnStarFourAnswersGame");

        TextureButton itemMatchingButton = GetNode<TextureButton>("GuiLayer/ItemMatchingButton");
        _ = itemMatchingButton.Connect("pressed", this, "OnStartItemMatchingGame");

        TextureButton differencesButton = GetNode<TextureButton>("GuiLayer/DifferencesButton");
        _ = differencesButton.Connect("pressed", this, "OnStartDifferencesGame");

    }

    public void OnStartMemoryGame()
    {
        // Passes only the game type; the inherited OpenGameScene chooses which scene to open.
        OpenGameScene((uint)GameTypeEnum.memory);
    }

    public void OnStarFourAnswersGame()
    {
        OpenNewScene("fourAnswers/FourAnswersScene.tscn");
    }

    public void OnStartItemMatchingGame()
    {
        OpenGameScene((uint)GameTypeEnum.itemMatching);
    }

    public void OnStartDifferencesGame()
    {
        OpenNewScene("differences/DifferencesGalleryScene.tscn");
    }
}
