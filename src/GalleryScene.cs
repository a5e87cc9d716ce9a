/*
 * Builds gallery thumbnails by adding a page to an offscreen transparent viewport, reading a
 * cropped image of it and then removing the page. The viewport and its pages are drawn at half
 * size. It also refreshes badges and starts grant animations for badges that became granted.
 */
using Godot;
using System;
using System.Collections.Generic;
using Godot.Collections;

public class GalleryScene : BaseScene {
    private static readonly Vector2 defaultViewportResolution = new Vector2(1280, 720);
    protected Viewport viewport;
    private const float viewportZoom = 0.5f;

    
    public override void _Ready() {
        base._Ready();

        // The viewport is halved once here, and AddPageToViewPort and GetTextureFromViewport rely
        // on that same 0.5 factor.
        viewport = GetNode<Viewport>("GuiLayer/Viewport");
        viewport.Hdr = false;
        viewport.Usage = Viewport.UsageEnum.Usage2d;
        viewport.Size *= viewportZoom;
        viewport.TransparentBg = true;
    }

    /// <summary>
    /// On entry, the list holds the badge names that were not granted before, and on exit it holds
    /// those still not granted. For example, with [A, B] passed in and only A now granted, A is
    /// animated and the list ends with B plus any other badge still not granted. Each newly granted
    /// badge gets a delay one step higher than the last.
    /// </summary>
    public static void SetupBadges(Node2D scene, List<string> nonGrantedBadges) {
        
        var notGranted = new Array<Badge>();
        foreach (var badgeName in nonGrantedBadges) {
            var badge = scene.GetNode<Badge>($"GuiLayer/{badgeName}");
            notGranted.Add(badge);
        }
        nonGrantedBadges.Clear();
        
        foreach (var node in scene.GetNode<CanvasLayer>("GuiLayer").GetChildren()) {
            if (node is Badge badge) {
                badge.SetupBadge();
                if (!badge.IsGranted()) {
                    nonGrantedBadges.Add(badge.Name);
                    notGranted.Remove(badge);
                }
            }
        }

        var delay = 0;
        foreach (var badge in notGranted) {
            badge.RunGrantAnimation(delay++);
        }
    }
    
    /// <summary>
    /// The page is laid out at 1280x720 and scaled by 0.5 to fit the halved viewport.
    /// </summary>
    protected void AddPageToViewPort(Control page) {
        viewport.AddChild(page);
        page.RectScale *= viewportZoom;
        page.RectSize = defaultViewportResolution;
    }

    /// <summary>
    /// pageRect is in page coordinates. The position is rounded down to even and shifted by -1, the
    /// size is rounded up to even and grown by 4, and both are then halved into viewport pixels.
    /// For example, position (101,50) becomes (100,50), then (99,49), then (49.5,24.5), and size
    /// (201,100) becomes (202,100), then (206,104), then (103,52).
    /// </summary>
    protected ImageTexture GetTextureFromViewport(Rect2 pageRect) {
        var img = viewport.GetTexture().GetData();
        var imageFlags = Convert.ToUInt32(Texture.FlagsEnum.Filter | Texture.FlagsEnum.Mipmaps);

        pageRect.Position = RoundVectorToEvenValue(pageRect.Position, -1);
        pageRect.Position -= Vector2.One * 1;
        pageRect.Position *= viewportZoom;
        
        pageRect.Size = RoundVectorToEvenValue(pageRect.Size, 1);
        pageRect.Size += Vector2.One * 4;
        pageRect.Size *= viewportZoom;
        
        var texture =  new ImageTexture();
        texture.CreateFromImage(img.GetRect(pageRect), imageFlags);
        // The second viewport child's scene file becomes the texture name, which
        // GalleryButton.SetRandomColor hashes. With fewer than two children the name is empty.
        texture.ResourceName = viewport.GetChildCount() >= 2 ? viewport.GetChild(1).Filename : "";
        return texture;
    }

    /// <summary>
    /// An odd component is moved by sign, down for -1 and up for +1. For example, (5,4) with sign 1
    /// becomes (6,4).
    /// </summary>
    private Vector2 RoundVectorToEvenValue(Vector2 vec, int sign) {
        if ((int)vec.x % 2 == 1) {
            vec += Vector2.Right * sign;
        }

        if ((int)vec.y % 2 == 1) {
            vec += Vector2.Down * sign;
        }
        
        return vec;
    }

    protected void RemovePageFromViewPort(Control page) {
        page.Visible = false;
        viewport.RemoveChild(page);
        page.QueueFree();
    }

    protected GalleryButton CreateGalleryButton(GridContainer container, GalleryButtonType buttonType, Rect2 visibleRect, Vector2 buttonSize, bool showDoneIcon) {
        return CreateGalleryButtonFromImage(container, buttonType, GetTextureFromViewport(visibleRect), buttonSize, showDoneIcon);
    }

    protected GalleryButton CreateGalleryButtonFromImage(GridContainer container, GalleryButtonType buttonType, ImageTexture image, Vector2 buttonSize, bool showDoneIcon) {
        // Coloring buttons load the coloring scene, and every other type loads the puzzle scene.
        var scene = GD.Load<PackedScene>("res://classes/scenes/gameChoose/" + (buttonType == GalleryButtonType.Coloring ? "ColoringGalleryButton.tscn" : "PuzzleGalleryButton.tscn")).Instance();

        var button = scene as GalleryButton;
        // Setting the minimum size as well keeps the grid from shrinking the button below
        // buttonSize.
        button.RectSize = button.RectMinSize = buttonSize;
        button.SetGalleryImage(image);
        button.ShowDoneIcon(showDoneIcon);
        container.AddChild(button);

        return button;
    }

    /// <summary>
    /// Columns are separated by 4 pixels and the base size is scaled evenly. For example, width
    /// 1000, 3 columns and base (300,200) give (1000-8)/3/300 ≈ 1.102, so about (330.7, 220.4).
    /// </summary>
    public static Vector2 CalculateGalleryButtonSize(float awailableWidth, int columnsNo, Vector2 galleryButtonBaseSize) {
        var scale = ((awailableWidth - 4 * (columnsNo - 1)) / columnsNo) / galleryButtonBaseSize.x;
        return galleryButtonBaseSize * scale;
    }
}
