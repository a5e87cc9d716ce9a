/*
 * Describes a country place that holds a greeting text, a greeting image and a greeting-sound
 * flag, which its base-class overrides return. Its sound clip lives in the countries folder as
 * mp3.
 */
using System;
using Godot;
using Godot.Collections;

public class CountryDefinition : PlaceDefinition
{
	private String greetingText;
	private String greetingImage;
	/// <summary>
	/// Defaults to true, so a country has a greeting sound unless told otherwise.
	/// </summary>
	private bool hasGreetingSound = true;

	public CountryDefinition(int id, string name, long regions) : base(id, name, regions)
	{
	}

	public override String GetSoundFileName()
	{
		return "countries/" + GetNameAsFileName(".mp3");
	}


	public void SetGreetingText(String text)
	{
		greetingText = text;
	}
	public override String GetGreetingText()
	{
		return greetingText;
	}

	public void SetGreetingImage(String text)
	{
		greetingImage = text;
	}

	public override String GetGreetingImage()
	{
		return greetingImage;
	}

	public void SetHasGreetingSound(bool value)
	{
		this.hasGreetingSound = value;
	}

	public override bool HasGreetingSound()
	{
		return hasGreetingSound;
	}
}
