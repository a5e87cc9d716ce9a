/*
 * Side panel for a selected map element, showing its face texture, its shape outline, its name and
 * a greeting. Its shown and hidden positions are worked out once in _Ready from the starting rect,
 * and the panel slides between them over 0.2 seconds. UpdateContent fills the panel and sets
 * greetingsSound. Pressing the hello button or its chat bubble reads greetingsSound to play the
 * greeting animation.
 */
using Godot;
using System;

public class MapElementPanel : Panel {
    private TextureRect mainTexture;
    private TextureRect shapeTexture;
    private Label nameLabel;
    private Vector2 showPosition, hidePosition;

    private SpeakAnimButton helloButton;
    private Label helloLabel;
    private TextureRect helloImage;
    private string greetingsSound;

    public override void _Ready() {
        mainTexture = GetNode<TextureRect>("MainTexture");
        shapeTexture = GetNode<TextureRect>("ShapeTexture");
        nameLabel = GetNode<Label>("NameLabel");
        
        helloButton = GetNode<SpeakAnimButton>("HelloButton");
        helloButton.Connect("pressed", this, nameof(OnHelloButton));
        helloButton.GetNode<TextureButton>("ChatBubble").Connect("pressed", this, nameof(OnHelloButton));
        helloLabel = helloButton.GetNode<Label>("ChatBubble/Label");
        helloImage = helloButton.GetNode<TextureRect>("ChatBubble/Texture");
        
        // Shown means the left edge sits at x = 0; hidden shifts it left by its full width, so a
        // 400-wide panel hides at x = -400, keeping the same y.
        showPosition = new Vector2(0, RectPosition.y);
        hidePosition = new Vector2(-RectSize.x, RectPosition.y);
    }

    private void OnHelloButton() {
        // An empty greetingsSound means the element has no greeting audio, so pressing does
        // nothing.
        if (greetingsSound != "") {
            helloButton.StartSpeakAnimation(greetingsSound);
        }
    }

    public void ShowPanel() {
        // A slide-in only starts when the panel is hidden or within 50 units of hidden, so calling
        // ShowPanel while it is already out does not restart the motion. It snaps to the hidden
        // spot first so the tween always starts from the edge.
        if (RectPosition.x <= hidePosition.x + 50) {
            RectPosition = hidePosition;
            CreateTween().TweenProperty(this, "rect_position", showPosition, 0.2f);
        }
    }

    public void HidePanel() {
        CreateTween().TweenProperty(this, "rect_position", hidePosition, 0.2f);
    }

    public void UpdateContent(MapElement mapElement) {
        mainTexture.Texture = mapElement.GetFaceTexture();
        shapeTexture.Texture = mapElement.GetShapeTexture();
        
        // Centering the pivot makes the zoom below scale the face around its middle instead of its
        // top-left corner.
        mainTexture.RectPivotOffset = mainTexture.RectSize / 2;
        mainTexture.RectScale = Vector2.One * GetZoomForMainTexture();
        nameLabel.Text = mapElement.GetPlaceName();
        
        string hello = mapElement.GetPlaceDefinition().GetGreetingText();
        string helloImg = mapElement.GetPlaceDefinition().GetGreetingImage();
        
        // A text greeting takes priority over an image. When neither exists, the button is hidden
        // and the sound is cleared so a stale sound from the last element cannot play.
        if (!String.IsNullOrEmpty(hello)) {
            SetupHelloButton(true, mapElement);
            helloLabel.Text = hello;
        }
        else if (!String.IsNullOrEmpty(helloImg)) {
            SetupHelloButton(false, mapElement);
            string resourceName = "res://resources/countries/greetings/" + helloImg;
            helloImage.Texture = GD.Load<Texture>(resourceName);
        }
        else {
            helloButton.Visible = false;
            greetingsSound = "";
        }
    }

    private void SetupHelloButton(bool labelVisible, MapElement mapElement) {
        helloButton.Visible = true;
        helloLabel.Visible = labelVisible;
        helloImage.Visible = !labelVisible;
        if (!mapElement.GetPlaceDefinition().HasGreetingSound()) {
            greetingsSound = "";
            return;
        }
        // The sound path uses the element's file name with an .mp3 extension under greetings/.
        greetingsSound = "greetings/" + mapElement.GetNameAsFileName(".mp3");
    }

    /// <summary>
    /// Chooses how much to zoom the face texture relative to the shape texture, returning 1 when
    /// there is no shape. When the shape image is relatively taller than its rect, the height ratio
    /// is used; otherwise the width ratio. Example: a 200x100 face, a 100x100 shape and a 300x150
    /// rect give shapeAspect 1 &lt; rectAspect 2, so the result is scaleY = 100/100 = 1.
    /// </summary>
    private float GetZoomForMainTexture() {
        if (shapeTexture.Texture == null) {
            return 1;
        }
        float rectAspect = shapeTexture.RectSize.Aspect();
        float shapeAspect = shapeTexture.Texture.GetSize().Aspect();
        
        float scaleY = mainTexture.Texture.GetSize().y / shapeTexture.Texture.GetSize().y;
        float scaleX = mainTexture.Texture.GetSize().x / shapeTexture.Texture.GetSize().x;
        
        return shapeAspect < rectAspect ? scaleY : scaleX;
    }
}
