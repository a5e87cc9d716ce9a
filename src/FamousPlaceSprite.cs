/*
 * Map element for a famous place: the exported id picks its definition after base setup, the face
 * texture comes from child FaceInner, and the shape texture from Face.
 */
using Godot;

public class FamousPlaceSprite : MapElement {
    [Export]
    private FamousPlaceId placeId = FamousPlaceId.Unspecified;

    public override void _Ready() {
        base._Ready();
        definition = DefinitionManager.GetFamousPlaceDefinition((int)placeId);
    }

    public override int GetElementId() {
        return (int)placeId;
    }

    public override Texture GetFaceTexture() {
        return faceSprite.GetNode<Sprite>("FaceInner").Texture;
    }

    public override Texture GetShapeTexture() {
        return faceSprite.Texture;
    }
} 
