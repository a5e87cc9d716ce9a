/*
 * Holds an ordered list of gallery subdirectories, each with element names and matching scene
 * paths, plus a cursor of subdirectory and element index. The cursor moves forward and backward
 * across subdirectory borders and wraps at both ends of the whole list.
 */
using System;
using System.Collections.Generic;
using Godot;

public class GallerySubDir {
    public readonly string subDirectoryName;
    public readonly List<string> elements;
    public readonly List<string> elementPaths;
    
    public GallerySubDir(string mainDirectory, string subDirectory, List<string> galleryElements) {
        subDirectoryName = subDirectory;
        elements = galleryElements;
        elementPaths = new List<string>(galleryElements.Count);
        string path = "res://classes/scenes/" + mainDirectory + "/" + subDirectory + "/";
        foreach(var element in galleryElements) {
            elementPaths.Add(path + element + ".tscn");
        }
    }
}

public class GalleryDir {
    private readonly string mainDirectoryName;
    
    private int currentSubDir = 0;
    private int currentElement = 0;
    
    private List<GallerySubDir> subDirs = new List<GallerySubDir>();

    public GalleryDir(string mainDirectory) {
        mainDirectoryName = mainDirectory;
    }
    
    public void AddSubDir(string subDirectory, List<string> galleryElements) {
        subDirs.Add(new GallerySubDir(mainDirectoryName, subDirectory, galleryElements));
    }

    public string GetCurrentElementResourcePath() {
        return subDirs[currentSubDir].elementPaths[currentElement];
    }

    public string GetCurrentSubDir() {
        return subDirs[currentSubDir].subDirectoryName;
    }

    public string GetCurrentElement() {
        return subDirs[currentSubDir].elements[currentElement];
    }

    public List<GallerySubDir> GetSubDirs() {
        return subDirs;
    }

    /// <summary>
    /// The indexes are stored unchecked, and out-of-range values fail only when a getter uses them.
    /// </summary>
    public void SetCurrentElement(int subDir, int element) {
        currentSubDir = subDir;
        currentElement = element;
    }

    public GallerySubDir GetSubDir(string name) {
        foreach (var subDir in subDirs) {
            if (subDir.subDirectoryName == name) {
                return subDir;
            }
        }

        return null;
    }
    
    public GalleryElementId GetCurrentElementId() {
        return new GalleryElementId {subDirName = subDirs[currentSubDir].subDirectoryName, elementName = subDirs[currentSubDir].elements[currentElement]};
    }    

    /// <summary>
    /// For example, with subdirectory sizes 3 and 2, cursor (0,2) moves to (1,0), and cursor (1,1)
    /// wraps to (0,0).
    /// </summary>
    public void GotoNextElement() {
        GallerySubDir subDir = subDirs[currentSubDir];
        
        currentElement++;
        if (currentElement >= subDir.elementPaths.Count) {
            currentElement = 0;
            currentSubDir = (currentSubDir + 1) % subDirs.Count;
        }
    }
    
    /// <summary>
    /// For example, with subdirectory sizes 3 and 2, cursor (0,0) wraps to (1,1), and (1,0) moves
    /// to (0,2).
    /// </summary>
    public void GotoPrevElement() {
        currentElement--;
        if (currentElement < 0) {
            currentSubDir--;
            if (currentSubDir < 0) {
                currentSubDir = subDirs.Count - 1;
            }

            var subDir = subDirs[currentSubDir];
            currentElement = subDir.elementPaths.Count - 1;
        }
    }
}


/// <summary>
/// Ids are equal when both names match, and equal ids hash the same because the hash comes from the
/// joined names.
/// </summary>
public class GalleryElementId {
    public string subDirName;
    public string elementName;

    public override int GetHashCode() {
        return (subDirName + elementName).GetHashCode();
    }

    public override bool Equals(object obj) {
        return Equals(obj as GalleryElementId);
    }

    public bool Equals(GalleryElementId obj) {
        return obj != null && obj.subDirName == subDirName && obj.elementName == elementName;
    }

}
