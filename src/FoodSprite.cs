/*
 * Map element for a food: the exported id selects its definition after base setup, the face
 * texture comes from FaceInner, and the shape texture from Face.
 */
using Godot;

public class FoodSprite : MapElement {
    [Export]
    private FoodId foodId = FoodId.Unspecified;

    public override void _Ready() {
        base._Ready();
        definition = DefinitionManager.GetFoodDefinition((int)foodId);
    }

    public override int GetElementId() {
        return (int)foodId;
    }

    public override Texture GetFaceTexture() {
        return faceSprite.GetNode<Sprite>("FaceInner").Texture;
    }

    public override Texture GetShapeTexture() {
        return faceSprite.Texture;
    }
}
