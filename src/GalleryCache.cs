/*
 * Keeps a process-wide static map of gallery thumbnails and done flags, keyed by directory and
 * name joined with "_". Removing an entry keeps its key but clears it, so later lookups see it as
 * not cached.
 */
using Godot;
using System.Collections.Generic;


public class GalleryCacheInfo {
    public ImageTexture image;
    public bool isDone;
    
    public GalleryCacheInfo(ImageTexture img, bool done) {
        image = img;
        isDone = done;
    }
    
    public void Clear() {
        image = null;
        isDone = false;
    }
}

public class GalleryCache {
    static Dictionary<string, GalleryCacheInfo> images = new Dictionary<string, GalleryCacheInfo>();
    
    public static bool IsInCache(string dir, string name) {
        var key = GetKey(dir, name);
        if (!images.ContainsKey(key)) {
            return false;
        }

        // Entries cleared by RemoveFromCache have a null image and count as missing.
        if (images[key] == null || images[key].image == null) {
            return false;
        }
        return true;
    }

    public static void AddToCache(string dir, string name, ImageTexture image, bool isDone) {
        var key = GetKey(dir, name);
        // An existing entry object is updated in place, so references from GetFromCache see the
        // new values.
        if (images.ContainsKey(key)) {
            images[key].image = image;
            images[key].isDone = isDone;
            return;
        }
        
        images[key] = new GalleryCacheInfo(image, isDone);
    }

    public static void RemoveFromCache(string dir, string name) {
        var key = GetKey(dir, name);
        if (images.ContainsKey(key)) {
            images[key].Clear();
        }
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a key never added. Cleared entries
    /// are returned with a null image.
    /// </summary>
    public static GalleryCacheInfo GetFromCache(string dir, string name) {
        return images[GetKey(dir, name)];
    }

    private static string GetKey(string dir, string name) {
       return dir + "_" + name; 
    }
}
