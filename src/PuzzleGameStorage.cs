/*
 * Keeps, for each puzzle page, a map from part id to a flag, both in memory and in a compressed
 * file in the user folder. The map is loaded lazily on first access. SavePuzzles updates one page
 * in memory and then rewrites the whole file. For each page the file holds two Pascal strings, a
 * 32-bit count, and then that many pairs of 32-bit values: the key, and 0 or 1 for the flag.
 */
using System;
using System.Collections.Generic;
using Godot;
using File = Godot.File;

public class PuzzleGameStorage {
    private static readonly string filePath = "user://puzzle.gk";
	private static Dictionary<GalleryElementId, Dictionary<int, bool>> savedPuzzles;
    
    public static bool HasPuzzlesForPage(GalleryElementId elementId) {
        LoadSavedPuzzlesIfNeeded();
        return savedPuzzles.ContainsKey(elementId);
    }

	public static Dictionary<int, bool> GetSavedPuzzles(GalleryElementId elementId) {
		LoadSavedPuzzlesIfNeeded();
		// Throws KeyNotFoundException for a page that is not stored, so check HasPuzzlesForPage
		// first.
		return savedPuzzles[elementId];
	}

	public static bool SavePuzzles(GalleryElementId elementId, Dictionary<int, bool> puzzlesToSave) {
		LoadSavedPuzzlesIfNeeded();
        // The memory copy is updated even if the file then fails to open and false is returned.
        savedPuzzles[elementId] = puzzlesToSave;

		File file = new File();
		Godot.Error err = file.OpenCompressed(filePath, File.ModeFlags.Write);
		if(err != Godot.Error.Ok)
			return false;

        foreach(var puzzles in savedPuzzles) {
			file.StorePascalString(puzzles.Key.subDirName);
            file.StorePascalString(puzzles.Key.elementName);

			Dictionary<int, bool> puzzlesDict = puzzles.Value;
			// The count is written even when it is zero, but the loader skips such entries, so
			// they do not come back after a restart.
			file.Store32((uint)puzzlesDict.Count);
			foreach(var puzzle in puzzlesDict) {
				file.Store32((uint)puzzle.Key);
				
				int puzzleIsSet = puzzle.Value ? 1 : 0;
				file.Store32((uint)puzzleIsSet);
			}
		}

        file.Close();
		return true;
	}

	private static void LoadSavedPuzzlesIfNeeded() {
		if(savedPuzzles != null)
			return;

        // The map is created before the file checks, so a missing or unreadable file leaves it
        // empty and no later call tries to load again.
        savedPuzzles = new Dictionary<GalleryElementId, Dictionary<int, bool>>();

		File file = new File();
		if(!file.FileExists(filePath))
			return;

		Godot.Error err = file.OpenCompressed(filePath, File.ModeFlags.Read);
		if(err != Godot.Error.Ok)
			return;

        UInt64 fileLength = file.GetLen();
		// Records are read one after another until the read position reaches the file length.
		while(file.GetPosition() < fileLength) {
            GalleryElementId elementId = new GalleryElementId();
			elementId.subDirName = (string)file.GetPascalString();
            elementId.elementName = (string)file.GetPascalString();

			int puzzlesDictCount = (int)file.Get32();
            if(puzzlesDictCount > 0) {
				Dictionary<int, bool> puzzlesDict = new Dictionary<int, bool>();
				for(int i = 0; i < puzzlesDictCount; ++i) {
					int key = (int)file.Get32();
					int val = (int)file.Get32();
					puzzlesDict.Add(key, (val != 0));
				}
                savedPuzzles[elementId] = puzzlesDict;
            }
		}

		file.Close();
	}
}
