/*
 * Map element for an animal: the exported id picks its definition after base setup, the face
 * texture comes from Face's child FaceInner, and the shape texture from Face itself.
 */
using Godot;

public class AnimalSprite : MapElement {
    [Export]
    private AnimalId animalId = AnimalId.Unspecified;

    public override void _Ready() {
        base._Ready();
        definition = DefinitionManager.GetAnimalDefinition((int)animalId);
    }

    public override int GetElementId() {
        return (int)animalId;
    }

    public override Texture GetFaceTexture() {
        return faceSprite.GetNode<Sprite>("FaceInner").Texture;
    }

    public override Texture GetShapeTexture() {
        return faceSprite.Texture;
    }
}
