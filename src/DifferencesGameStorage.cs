/*
 * Keeps the found-difference marks for every puzzle in a static dictionary keyed by
 * GalleryElementId, loaded lazily from one compressed file in the user directory on first use.
 * Each save replaces one puzzle's entry in memory and rewrites the whole file. Per puzzle, the
 * file holds the subdirectory and element names as Pascal strings, a 32-bit mark count, then that
 * many pairs of a 32-bit mark id and a 32-bit 0 or 1.
 */
using System.Collections.Generic;
using Godot;
using File = Godot.File;

public class DifferencesGameStorage
{
    private static readonly string filePath = "user://differences.gk";
    private static Dictionary<GalleryElementId, Dictionary<int, bool>> savedDifferences;

    public static Dictionary<int, bool> GetSavedDifferences(GalleryElementId elementId)
    {
        LoadSavedDifferencesIfNeeded();
        // Null means nothing is saved for this puzzle; callers treat that as all marks hidden.
        if (!savedDifferences.ContainsKey(elementId))
        {
            return null;
        }

        // The cached dictionary itself is returned, not a copy.
        return savedDifferences[elementId];
    }

    public static bool SaveDifferences(GalleryElementId elementId, Dictionary<int, bool> differencesToSave)
    {
        LoadSavedDifferencesIfNeeded();
        // The cache is updated before writing, so it holds the new data even when the file cannot
        // be opened and false is returned.
        savedDifferences[elementId] = differencesToSave;
        
        File file = new File();
        if (file.OpenCompressed(filePath, File.ModeFlags.Write) != Error.Ok)
        {
            return false;
        }

        foreach (var saveDiffKeyVal in savedDifferences)
        {
            file.StorePascalString(saveDiffKeyVal.Key.subDirName);
            file.StorePascalString(saveDiffKeyVal.Key.elementName);
            var differences = saveDiffKeyVal.Value;
            file.Store32((uint) differences.Count);

            foreach (var diffKeyVal in differences)
            {
                file.Store32((uint) diffKeyVal.Key);
                int diffVal = diffKeyVal.Value ? 1 : 0;
                file.Store32((uint) diffVal);
            }
        }

        file.Close();
        return true;
    }

    private static void LoadSavedDifferencesIfNeeded()
    {
        if (savedDifferences != null)
        {
            return;
        }

        // Created before any check, so a missing or unreadable file leaves an empty cache, and
        // loading is not tried again.
        savedDifferences = new Dictionary<GalleryElementId, Dictionary<int, bool>>();
        File file = new File();

        if (!file.FileExists(filePath))
        {
            return; // no save file
        }

        if (file.OpenCompressed(filePath, File.ModeFlags.Read) != Error.Ok)
        {
            return;
        }

        ulong fileSize = file.GetLen();
        while (file.GetPosition() < fileSize)
        {
            GalleryElementId id = new GalleryElementId();
            id.subDirName = file.GetPascalString();
            id.elementName = file.GetPascalString();

            int differenceCount = (int) file.Get32();
            // Puzzles saved with zero marks are read past but not put back into the cache.
            if (differenceCount > 0)
            {
                Dictionary<int, bool> differenceMarks = new Dictionary<int, bool>();
                for (int j = 0; j < differenceCount; j++)
                {
                    int markId = (int) file.Get32();
                    bool isUncovered = file.Get32() != 0;
                    differenceMarks.Add(markId, isUncovered);
                }

                savedDifferences[id] = differenceMarks;
            }
        }

        file.Close();
    }
}
