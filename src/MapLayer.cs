using Godot;
using System.Collections.Generic;

/// <summary>
/// The map the map games play on: one node per quiz element holds that kind's sprites, and the
/// elements of the current setup are moved under ActiveElements, where taps can select them.
/// </summary>
public class MapLayer : Node2D {
    [Signal]
    public delegate void MapSelectedSignal(Vector2 clickPosition);

    [Signal]
    public delegate void MapElementSelectedSignal(MapElement sprite);

    [Signal]
    public delegate void MapElementSecondSelectedSignal(MapElement sprite);

    private MapCamera mapCamera;
    private Node2D activeElements;
    private Node2D lastElementsNode;
    private MapElement selectedElement;
    private bool selectionEnabled = true;

    public override void _Ready() {
        mapCamera = GetNode<MapCamera>("MapCamera");
        mapCamera.SetCameraLimits(MapConfig.mapLeft, MapConfig.mapRight, MapConfig.mapTop, MapConfig.mapBottom);
        mapCamera.Connect("ClickOnMapSignal", this, nameof(OnClickOnMapSignal));

        activeElements = GetNode<Node2D>("ActiveElements");
    }

    /// <summary>
    /// Returns the elements of the last setup to their own node, then moves the elements of the
    /// given kind whose id is in ids under ActiveElements.
    /// </summary>
    public Godot.Collections.Array SetupMapElements(uint quizElement, HashSet<int> ids, bool covered) {
        foreach (MapElement element in activeElements.GetChildren()) {
            activeElements.RemoveChild(element);
            lastElementsNode.AddChild(element);
            element.Visible = false;
        }

        lastElementsNode = GetNode<Node2D>(Utils.GetResourceName(quizElement).TrimEnd('/'));

        var elements = new Godot.Collections.Array();
        foreach (var node in lastElementsNode.GetChildren()) {
            var element = node as MapElement;
            if (element == null || !ids.Contains(element.GetElementId())) {
                continue;
            }
            lastElementsNode.RemoveChild(element);
            activeElements.AddChild(element);
            element.Visible = true;
            element.SetCovered(covered);
            elements.Add(element);
        }
        return elements;
    }

    public Node2D GetActiveElementsNode() {
        return activeElements;
    }

    public void EnableSelection(bool enable) {
        selectionEnabled = enable;
    }

    /// <summary>
    /// Every click is reported; while selection is enabled a tap on the selected element is a
    /// second selection, and any other tap selects the element under it, or nothing.
    /// </summary>
    private void OnClickOnMapSignal(Vector2 clickPosition) {
        EmitSignal(nameof(MapSelectedSignal), clickPosition);
        if (!selectionEnabled) {
            return;
        }

        MapElement element = FindElementAtPosition(clickPosition);
        if (element != null && !element.CanBeSelected()) {
            element = null;
        }

        if (element != null && element == selectedElement) {
            EmitSignal(nameof(MapElementSecondSelectedSignal), element);
            return;
        }

        UnselectElements();
        selectedElement = element;
        selectedElement?.SelectElement();
        EmitSignal(nameof(MapElementSelectedSignal), element);
    }

    public void UnselectElements() {
        if (selectedElement != null) {
            selectedElement.UnselectElement();
            selectedElement = null;
        }
    }

    /// <summary>
    /// The element drawn on top wins when sprites overlap: the highest ZIndex, and among equal
    /// ones the last child.
    /// </summary>
    public MapElement FindElementAtPosition(Vector2 point) {
        MapElement found = null;
        for (int i = activeElements.GetChildCount() - 1; i >= 0; --i) {
            MapElement element = activeElements.GetChild(i) as MapElement;
            if (element != null && element.GetRect().HasPoint(element.ToLocal(point)) && (found == null || element.ZIndex > found.ZIndex)) {
                found = element;
            }
        }
        return found;
    }

    /// <summary>
    /// The world region centres on the whole map, any other on the middle of the active elements.
    /// </summary>
    public void CenterOnRegion(uint regionFlag) {
        if (regionFlag == RegionFlag.world) {
            SetMapPosition(new Vector2(MapConfig.mapLeft + MapConfig.mapRight, MapConfig.mapTop + MapConfig.mapBottom) / 2);
            return;
        }

        Rect2 bounds = new Rect2(((Node2D)activeElements.GetChild(0)).GlobalPosition, Vector2.Zero);
        foreach (Node2D element in activeElements.GetChildren()) {
            bounds = bounds.Expand(element.GlobalPosition);
        }
        SetMapPosition(bounds.Position + bounds.Size / 2);
    }

    public void CenterOnElement(MapElement element) {
        SetMapPosition(element.GlobalPosition);
    }

    public void SetMapPosition(Vector2 position) {
        mapCamera.SetPositionWithLimits(position);
    }
}
