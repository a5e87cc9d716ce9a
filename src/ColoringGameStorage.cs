/*
 * Persists each gallery element's part colors in one compressed user file, cached in a static
 * dictionary that is loaded lazily on first use. Every save rewrites the whole file from that
 * cache. Each record holds the subdirectory and element name strings, a 32-bit count, and then
 * that many pairs of 32-bit part id and RGBA color.
 */
using Godot;
using System;
using System.Collections.Generic;

public class ColoringGameStorage {
    /// <summary>
    /// A dictionary keyed by GalleryElementId, so lookups depend on that type's Equals and
    /// GetHashCode.
    /// </summary>
    private static Dictionary<GalleryElementId, Dictionary<int, int>> savedColors = null;

    private static readonly String filePath = "user://coloring.gk";

    public static bool HasColorsForElement(GalleryElementId elementId) {
        LoadSavedColorsIfNeeded();
        return savedColors.ContainsKey(elementId);
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown element, so check HasColorsForElement first.
    /// </summary>
    public static Dictionary<int, int> GetSavedColors(GalleryElementId elementId) {
        LoadSavedColorsIfNeeded();
        return savedColors[elementId];
    }

    public static bool SaveColors(GalleryElementId elementId, Dictionary<int, int> colorsToSave) {
        LoadSavedColorsIfNeeded();
        // The cache is updated even when opening the file fails, so the colors stay in memory for
        // this session while the method returns false.
        savedColors[elementId] = colorsToSave;

        File file = new File();
        Error error = file.OpenCompressed(filePath, File.ModeFlags.Write);
        if (error != Godot.Error.Ok) {
            return false;
        }
        foreach (var item in savedColors) {
            file.StorePascalString(item.Key.subDirName);
            file.StorePascalString(item.Key.elementName);
            Dictionary<int, int> element_colors = item.Value;
            file.Store32((uint)element_colors.Count);
            foreach (var item_color in element_colors) {
                // The uint cast keeps the bit pattern, so RGBA values that are negative as ints
                // come back unchanged through the int cast on load.
                file.Store32((uint)item_color.Key);
                file.Store32((uint)item_color.Value);
            }
        }
        file.Close();
        return true;
    }

    private static void LoadSavedColorsIfNeeded() {
        if (savedColors != null) {
            return;
        }
        // Assigned before any read, so a missing or unreadable file leaves an empty cache and is
        // never reread.
        savedColors = new Dictionary<GalleryElementId, Dictionary<int, int>>();

        File file = new File();
        if (! file.FileExists(filePath)) {
            return;
        }
        Error error = file.OpenCompressed(filePath, File.ModeFlags.Read);
        if (error != Godot.Error.Ok) {
            return;
        }
        ulong file_length = file.GetLen();
        while (file.GetPosition() < file_length) {
            GalleryElementId elementId = new GalleryElementId();
            elementId.subDirName = file.GetPascalString();
            elementId.elementName = file.GetPascalString();
            int element_colors_cnt = (int)file.Get32();
            // A record with zero colors is read but not cached, so that element then reports no
            // saved colors.
            if (element_colors_cnt > 0) {
                Dictionary<int, int> element_colors = new Dictionary<int, int>();
                for (int i = 0; i < element_colors_cnt; i++) {
                    int key = (int)file.Get32();
                    int val = (int)file.Get32();
                    element_colors.Add(key, val);
                }
                savedColors[elementId] = element_colors;
            }
        }
        file.Close();
    }
}
