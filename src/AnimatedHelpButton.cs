/*
 * Plays a voice clip in the current language while animating a sprite. Speaking starts the part1
 * animation, and part2 plays once the sprite reports that part1 has finished. When the clip ends,
 * the finished handler is unhooked and the sprite resets to frame 0 of part1.
 */
using Godot;
using System;

public class AnimatedHelpButton : TextureButton
{
	private AnimatedSprite animatedSprite;
	private AudioStreamPlayer audioPlayer;

	public override void _Ready()
	{
		audioPlayer = GetNode<AudioStreamPlayer>("AudioStreamPlayer");
		animatedSprite = GetNode<AnimatedSprite>("AnimatedSprite");
		animatedSprite.Connect("animation_finished", this, nameof(Animation1Finished));
	}
	
	public override void _ExitTree()
	{
		base._ExitTree();
		DisconnectAudioPlayer();
	}

	public void PlaySpeakAnimation(String soundName)
	{
		animatedSprite.Play("part1", false);
		audioPlayer.Stream = (AudioStream)GD.Load("res://resources/sounds/" + LanguageManager.GetCurrentLanguage().GetLanguageCode() + "/" + soundName);
		audioPlayer.Play();
		
		// This guard skips connecting again when the call comes while an earlier clip is still
		// playing and the handler is still attached.
		if (!audioPlayer.IsConnected("finished", this, nameof(SoundFinished)))
		{
			audioPlayer.Connect("finished", this, nameof(SoundFinished));
		}
	}

	private void StopSpeakAnimation()
	{
		animatedSprite.Stop();
		animatedSprite.Animation = "part1";
		animatedSprite.Frame = 0;
	}
	
	private void SoundFinished()
	{
		DisconnectAudioPlayer();
		StopSpeakAnimation();
	}

	private void DisconnectAudioPlayer()
	{
		if (audioPlayer.IsConnected("finished", this, nameof(SoundFinished)))
		{
			audioPlayer.Disconnect("finished", this, nameof(SoundFinished));
		}
	}

	private void Animation1Finished()
	{
		animatedSprite.Play("part2", false);
	}
}
