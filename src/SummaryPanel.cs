/*
 * End-of-game summary panel: it plays a character animation, bursts particles, scales in up to
 * three stars, and offers buttons to go home or continue. Continuing skips game modes whose quiz
 * element is not purchased, updates the shared game-choice info and loads the game scene for the
 * new mode. If no purchased mode remains, it acts like the home button. Both paths pop the scene
 * manager's stack before changing scene.
 */
using System;
using Godot;

public class SummaryPanel : Panel
{
    private AnimatedSprite animatedSprite;
    private Godot.Collections.Array<TextureRect> stars = new Godot.Collections.Array<TextureRect>();

    public override void _Ready()
    {
        // Order matters: ShowStarsWithAnimation reveals stars from the start of this list, so the
        // right star fills first.
        stars.Add(GetNode<TextureRect>("StarRight"));
        stars.Add(GetNode<TextureRect>("StarMiddle"));
        stars.Add(GetNode<TextureRect>("StarLeft"));

        GetNode<TextureButton>("HomeButton").Connect("pressed", this, "OnHomeButtonClick");
        GetNode<TextureButton>("NextButton").Connect("pressed", this, "OnNextGameClick");

        animatedSprite = GetNode<AnimatedSprite>("GeoMan/AnimatedSprite");
    }

    private void OnHomeButtonClick()
    {
        GlobalAudioPlayer.GetPlayer(this).PlayAudio("click.mp3");
        // The popped value is a scene path and becomes the scene to change to.
        var res = SceneManager.GetSceneManager().PopScene("");
        GetTree().ChangeScene(res);
    }

    private GameMode GetNextPurchasedGameMode()
    {
        IapManager iapManager = IapManager.GetInstance(this);
        GameMode nextGameMode = GameModeManager.GetNextGameMode(GameChooseScene.SharedInfo.gameMode);
        // Walks forward through the game modes until one with a purchased quiz element is found;
        // null ends the walk.
        while (nextGameMode != null && !iapManager.IsGameModePurchased(nextGameMode.GetQuizElement()))
        {
            nextGameMode = GameModeManager.GetNextGameMode(nextGameMode);
        }
        return nextGameMode;
    }

    private void OnNextGameClick()
    {
        GameMode nextGameMode = GetNextPurchasedGameMode();
        if (nextGameMode == null) 
        {
            // no more game modes
            OnHomeButtonClick();
            return;
        }
        GameChooseScene.SharedInfo.gameMode = nextGameMode;
        GameChooseScene.SharedInfo.wasBestScore = false;
        string nextScene = GameTypeWrapper.GetWrapper(GameChooseScene.SharedInfo.gameType).GetGameSceneName();
        GlobalAudioPlayer.GetPlayer(this).PlayAudio("click.mp3");
        // The popped value is not used here, because the next scene path is built from the game
        // type.
        SceneManager.GetSceneManager().PopScene("");
        GetTree().ChangeScene("res://classes/scenes/" + nextScene);
    }

    public void ShowStarsWithAnimation(int count)
    {
        RunSummaryAnimation();
        // Tweeners on a SceneTreeTween run one after another, so after a 0.3 s pause each star
        // grows in turn, each following its own 0.4 s delay.
        SceneTreeTween tween = CreateTween().SetEase(Tween.EaseType.Out).SetTrans(Tween.TransitionType.Back);
        tween.TweenInterval(0.3f);
        foreach (TextureRect star in stars)
        {
            // Every star starts nearly invisible, and only the first count stars are animated; for
            // example, count 2 grows the right and middle stars while the left one stays at scale
            // 0.01.
            star.RectScale = 0.01f * Vector2.One;
            if (count > 0)
            {
                tween.TweenProperty(star, "rect_scale", Vector2.One, 0.85f).SetDelay(0.4f);
            }
            --count;
        }
    }

    private void RunSummaryAnimation()
    {
        animatedSprite.Connect("animation_finished", this, "SummaryAnimationFinished");
        animatedSprite.Play();
        SceneTreeTween tween = CreateTween();
        // The particles start 0.65 s after the character animation begins.
        tween.TweenInterval(0.65f);
        tween.TweenCallback(this, "RunParticleAnimation");
    }

    private void SummaryAnimationFinished()
    {
        animatedSprite.Stop();
        animatedSprite.Frame = 15;
    }

    private void RunParticleAnimation()
    {
        GetNode<CPUParticles2D>("Control/CPUParticles2D").Restart();
    }
}
