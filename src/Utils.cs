/*
 * Static helpers for screen size in design units, hit-testing of draggable items and polygons,
 * texture scaling, child removal, and lookups keyed by a numeric quiz element code. Codes 1 and 2
 * share the country definitions but use different resource folders, codes 3 to 5 each have their
 * own definitions and folder, and any other code yields null or an empty string.
 * GetRandomMapElementsIds combines the id lookup with RandomHelper to keep a random subset.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public class Utils
{
    /// <summary>
    /// Buffer filled by GetScreenSize; because Vector2 is a struct, each caller receives a copy.
    /// </summary>
    private static Vector2 sizeVector;

    public static float GetScreenWidth()
    {
        // Keeps a 1280 minimum and widens with the window's aspect; for example, a 2400x1080
        // window gives max(1280, 2.222 * 720) = 1600.
        return Mathf.Max(1280f, OS.WindowSize.Aspect() * 720f);
    }

    public static float GetScreenHeight()
    {
        // Grows the height for windows taller than 16:9; for example, a 1024x768 window gives
        // max(720, 0.75 * 1280) = 960.
        return Mathf.Max(720f, OS.WindowSize.y / OS.WindowSize.x * 1280f);
    }

    public static Vector2 GetScreenSize()
    {
        sizeVector.x = GetScreenWidth();
        sizeVector.y = GetScreenHeight();
        return sizeVector;
    }

    public static IGameItem GetItemAtPosition(Godot.Control container, Vector2 position)
    {
        Godot.Collections.Array items = container.GetChildren();
        // Scans from the last child, which Godot draws on top, so the topmost draggable item under
        // the point wins.
        for (int i = container.GetChildCount() - 1; i >= 0; i--)
        {
            if (items[i] is IGameItem item && item.CanBeDragged() && item.IsPointInside(position))
            {
                return item;
            }
        }
        return null;
    }

    public static bool IsPointInPolygonCheck(Vector2[] polygon, Vector2 point, Vector2 scale)
    {
        int polyCorners = polygon.Length;
        int i, j;
        bool c = false;
        // Even-odd ray casting counts the polygon edges crossed by a ray running right from the
        // point, and an odd count means the point is inside. j trails i, so each pair is one edge,
        // starting with the closing edge from the last corner to the first.
        for (i = 0, j = polyCorners - 1; i < polyCorners; j = i++)
        {
            Vector2 pi = polygon[i] * scale;
            Vector2 pj = polygon[j] * scale;
            // The first test fails for horizontal edges, so the division below never has a zero
            // denominator.
            if (((pi.y > point.y) != (pj.y > point.y)) &&
            (point.x < (pj.x - pi.x) * (point.y - pi.y) / (pj.y - pi.y) + pi.x))
            {
                c = !c;
            }
        }
        return c;
    }

    public static float GetScalledTextureZoom(Godot.Control control, Texture texture)
    {
        // Fits the longer texture side to the control's width; for example, a 512x256 texture in a
        // control 128 wide gives 0.25.
        float textureSize = Math.Max(texture.GetSize().x, texture.GetSize().y);
        return control.RectSize.x / textureSize;
    }

    public static void RemoveAllChildren(Node node)
    {
        foreach (Node child in node.GetChildren())
        {
            // RemoveChild takes the child out of the tree at once, while QueueFree frees it at the
            // end of the frame.
            node.RemoveChild(child);
            child.QueueFree();
        }
    }

    public static PlaceDefinition GetPlaceDefinition(uint quizElement, int elementId)
    {
        if (quizElement == 1u || quizElement == 2u)
        {
            return DefinitionManager.GetCountryDefinition(elementId);
        }
        if (quizElement == 5u)
        {
            return DefinitionManager.GetFoodDefinition(elementId);
        }
        if (quizElement == 3u)
        {
            return DefinitionManager.GetFamousPlaceDefinition(elementId);
        }
        if (quizElement == 4u)
        {
            return DefinitionManager.GetAnimalDefinition(elementId);
        }
        return null;
    }

    public static System.Collections.Generic.HashSet<int> GetMapElementsIds(uint quizElement, long regionFlag, bool includeSimilar)
    {
        if (quizElement == 1u || quizElement == 2u)
        {
            return DefinitionManager.GetCountryDefinitionIds(regionFlag, includeSimilar);
        }
        if (quizElement == 3u)
        {
            return DefinitionManager.GetFamousPlaceDefinitionIds(regionFlag, includeSimilar);
        }
        if (quizElement == 4u)
        {
            return DefinitionManager.GetAnimalDefinitionIds(regionFlag, includeSimilar);
        }
        if (quizElement == 5u)
        {
            return DefinitionManager.GetFoodDefinitionIds(regionFlag, includeSimilar);
        }
        return null;
    }

    public static System.Collections.Generic.HashSet<int> GetRandomMapElementsIds(uint quizElement, uint regionFlag, int itemsCount)
    {
        // Similar elements are excluded, and the uint region flag widens to long.
        System.Collections.Generic.HashSet<int> ids = GetMapElementsIds(quizElement, regionFlag, false);
        if (ids == null)
        {
            return null;
        }
        // Example: 30 ids with itemsCount 10 removes 20 at random and leaves 10, while an
        // itemsCount at or above the set size returns the whole set.
        int toRemoveCount = ids.Count - itemsCount;
        if (toRemoveCount > 0)
        {
            RandomHelper.RemoveIdsFromSet(ids, toRemoveCount);
        }

        return ids;
    }

    public static string GetResourceName(uint quizElement)
    {
        if (quizElement == 1u)
        {
            return "countries/";
        }
        if (quizElement == 2u)
        {
            return "flags/";
        }
        if (quizElement == 4u)
        {
            return "animals/";
        }
        if (quizElement == 3u)
        {
            return "places/";
        }
        if (quizElement == 5u)
        {
            return "foods/";
        }
        return "";
    }

    public static string GetResourcePath(uint quizElement)
    {
        if (quizElement == 1u)
        {
            return "res://resources/countries/";
        }
        if (quizElement == 2u)
        {
            return "res://resources/flags/";
        }
        if (quizElement == 4u)
        {
            return "res://resources/animals/";
        }
        if (quizElement == 3u)
        {
            return "res://resources/places/";
        }
        if (quizElement == 5u)
        {
            return "res://resources/foods/";
        }
        return "";
    }
}
