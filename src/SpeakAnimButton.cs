using Godot;

public class SpeakAnimButton : TextureButton
{
    private string soundFileName = "";
    private AnimatedSprite animatedSprite;
    private AudioStreamPlayer audioPlayer;

    public override void _Ready()
    {
        audioPlayer = GetNode<AudioStreamPlayer>("AudioStreamPlayer");
        animatedSprite = GetNode<AnimatedSprite>("AnimatedSprite");
    }

    public void StartSpeakAnimation(string soundFile)
    {
        soundFileName = soundFile;
        // An empty name does not start anything; a part1 already in progress still finishes, but
        // Animation1Finished then sees the empty name and stops before part2.
        if (soundFileName == "")
        {
            return;
        }

        animatedSprite.Play("part1");
        // The IsConnected check keeps repeated starts from connecting the same handler twice.
        if (!animatedSprite.IsConnected("animation_finished", this, "Animation1Finished"))
        {
            animatedSprite.Connect("animation_finished", this, "Animation1Finished");
        }
    }

    private void Animation1Finished()
    {
        // Disconnecting first keeps a later animation_finished, such as one from part2, from
        // running this handler again.
        if (animatedSprite.IsConnected("animation_finished", this, "Animation1Finished"))
        {
            animatedSprite.Disconnect("animation_finished", this, "Animation1Finished");
        }
        if (soundFileName == "")
        {
            return;
        }
        animatedSprite.Play("part2");
        audioPlayer.Stream = (AudioStream)GD.Load("res://resources/sounds/" + soundFileName);
        audioPlayer.Play();
        if (!audioPlayer.IsConnected("finished", this, "SoundFinished"))
        {
            // As with the animation signal, the check prevents a second connection if part2 is
            // reached again before the sound ends.
            audioPlayer.Connect("finished", this, "SoundFinished");
        }
    }

    private void SoundFinished()
    {
        DisconnectAudioPlayer();
        StopSpeakAnimation();
    }

    private void StopSpeakAnimation()
    {
        animatedSprite.Stop();
        animatedSprite.Animation = "part1";
        animatedSprite.Frame = 0;
    }

    private void DisconnectAudioPlayer()
    {
        if (audioPlayer.IsConnected("finished", this, "SoundFinished"))
        {
            audioPlayer.Disconnect("finished", this, "SoundFinished");
        }
    }
}
