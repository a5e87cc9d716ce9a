/*
 * A gallery thumbnail button: it shows an image, has done and locked icons, and gets a tint picked
 * from four colours by the image's name.
 */
using Godot;

public class GalleryButton : TextureButton {

    private static readonly Color[] colors = {
        new Color(0.12f, 0.8f, 0.87f, 1f),
        new Color(1f, 0.46f, 0.55f, 1f),
        new Color(0.95f, 0.71f, 0.16f, 1f),
        new Color(0.74f, 0.94f, 0.05f, 1f),
    };
    
    public override void _Ready() {
    }

    public void SetRandomColor() {
        // Casting the hash to uint turns negative values into large positive ones, so % 4 always
        // gives an index from 0 to 3. The same name gives the same colour within a run.
        var index = (uint)GetGalleryImage().ResourceName.GetHashCode() % 4;
        SelfModulate = colors[index];
    }

    public void SetGalleryImage(Texture texture) {
        GetNode<TextureRect>("GalleryImage").Texture = texture;
    }

    public ImageTexture GetGalleryImage() {
        return GetNode<TextureRect>("GalleryImage").Texture as ImageTexture;
    }
    
    public void ShowDoneIcon(bool visibility) {
        GetNode<TextureRect>("DoneIcon").Visible = visibility;
    }

    public void ShowLockedIcon(bool visibility) {
        GetNode<TextureRect>("LockedIcon").Visible = visibility;
    }
}
