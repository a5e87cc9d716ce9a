/*
 * Free-browsing map viewer. The upper panel shows buttons for quiz elements 2, 4, 3 and 5, and
 * pressing one rebuilds the map elements for that mode. Selecting an element plays its localized
 * sound, if it has one, then fills MapElementPanel and slides it in. A null selection or a second
 * selection hides the panel.
 */
using Godot;

public class ViewMapScene : BaseScene {
    private MapLayer mapInstance;
    private UpperPanel upperPanel;
    private MapElementPanel mapElementPanel;
    private uint quizElement;

    public override void _Ready() {
        base._Ready();
        
        GetNode<TextureButton>("GuiLayer/ExitButton").Connect("pressed", this, nameof(CloseScene));
        
        upperPanel = GetNode<UpperPanel>("GuiLayer/UpperPanel");
        upperPanel.Connect("QeButtonPressedSignal", this, nameof(QeButtonPressed));

        mapElementPanel = GetNode<MapElementPanel>("GuiLayer/MapElementPanel");
        
        mapInstance = GetNode<MapLayer>("MapNode");
        mapInstance.Connect("MapSelectedSignal", this, nameof(OnMapSelectedSignal));
        mapInstance.Connect("MapElementSelectedSignal", this, nameof(OnMapElementSelectedSignal));
        mapInstance.Connect("MapElementSecondSelectedSignal", this, nameof(OnMapElementSecondSelectedSignal));

        // The first entry is highlighted and loaded at start; quizElement starts at 0, so the
        // first change to 2 passes the equality check.
        Godot.Collections.Array<uint> qes = new Godot.Collections.Array<uint> {2u, 4u, 3u, 5u};
        upperPanel.SetupQeButtons(qes);
        upperPanel.ToogleSelection(qes[0]);
        QeButtonPressed(qes[0]);
              
        upperPanel.RunAnimation();
    }

    public void OnMapSelectedSignal(Vector2 clickPosition) {
        // just do nothing
    }

    public void OnMapElementSelectedSignal(MapElement sprite) {
        if (sprite == null) {
            mapElementPanel.HidePanel();
            return;
        }
        string fileName = sprite.GetPlaceDefinition().GetSoundFileName();
        // An empty file name means the element has no sound.
        if (fileName != "") {
            PlayAudioLocalized(fileName);
        }
        mapElementPanel.UpdateContent(sprite);
        mapElementPanel.ShowPanel();
    }
    
    private void OnMapElementSecondSelectedSignal(MapElement sprite) {
        mapInstance.UnselectElements();
        mapElementPanel.HidePanel();
    }

    private void QeButtonPressed(uint qe) {
        ChangeMapMode(qe);
    }

    private void ChangeMapMode(uint newQuizElement) {
        // Pressing the mode already shown does nothing, so the map is not rebuilt.
        if (quizElement == newQuizElement) {
            return;
        }
        quizElement = newQuizElement; 
        // The selection is cleared and the panel hidden before rebuilding, so the panel cannot
        // keep showing an element from the previous mode.
        mapInstance.UnselectElements();
        mapElementPanel.HidePanel();
        mapInstance.SetupMapElements(quizElement, Utils.GetMapElementsIds(quizElement, 127L, true), false);
    }
}
