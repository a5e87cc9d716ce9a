/*
 * Draws random MapElements from the array given to SetupLottery. The field holds the caller's own
 * array, so erasing also removes the element there. EraseDrawedElement removes the index of the
 * latest draw.
 */
using Godot;
using System;

public class MapElementLottery {
    private Godot.Collections.Array mapElements;
    private int lastDrawedElement = -1;

    public void SetupLottery (Godot.Collections.Array elements) {
        mapElements = elements;
    } 

    public MapElement DrawElement() {
        lastDrawedElement = (int)(GD.Randi() % mapElements.Count);
        return (mapElements[lastDrawedElement] as MapElement);
    }

    public MapElement DrawElementAndErase() {
        MapElement res = DrawElement();
        EraseDrawedElement();
        return res;
    }

    public void EraseDrawedElement() {
        mapElements.RemoveAt(lastDrawedElement);
    }
}
