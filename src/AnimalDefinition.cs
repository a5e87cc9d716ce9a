/*
 * Describes an animal place whose sound clip lives in the animals folder as mp3.
 */
using System;
using Godot;
using Godot.Collections;

public class AnimalDefinition : PlaceDefinition
{
	public AnimalDefinition(int id, string name, long regions) : base(id, name, regions)
	{
	}
	
	public override String GetSoundFileName()
	{
		return "animals/" + GetNameAsFileName(".mp3");
	}
}
