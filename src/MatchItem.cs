/*
 * One picture in the matching game. Setup sizes and places it, shows a background chosen by quiz
 * element, and loads its image into either the flag texture or the main texture. The game scene
 * reads its match id, matched flag and connector point, and tapping the main texture plays the
 * place's localized sound.
 */
using Godot;

public class MatchItem : Panel, IGameItem
{
    /// <summary>
    /// Right-side items get hit areas 1.5 times wider, extending past their right edge.
    /// </summary>
    private static readonly Vector2 resizeVector = new Vector2(1.5f, 1);
    private bool isOnRight;
    private TextureButton mainTexture;
    private TextureRect flagTexture;
    private Panel bgGray, bgGrass, bgSand, bgFlagPole;
    private int matchId;
    private bool isMatched;
    private Vector2 connectorPosition;
    private PlaceDefinition placeDefinition;

    public override void _Ready()
    {
        mainTexture = GetNode<TextureButton>("Panel/MainTexture");
        _ = mainTexture.Connect("pressed", this, "OnMatchItemClick");
        flagTexture = GetNode<TextureRect>("Panel/BgFlagPole/Flag");

        bgGray = GetNode<Panel>("Panel/BgGray");
        bgGrass = GetNode<Panel>("Panel/BgGrass");
        bgSand = GetNode<Panel>("Panel/BgSand");
        bgFlagPole = GetNode<Panel>("Panel/BgFlagPole");
    }

    private void OnMatchItemClick()
    {
        string soundFileName = placeDefinition.GetSoundFileName();
        // Places with an empty sound name play nothing.
        if (soundFileName != "")
        {
            GlobalAudioPlayer.GetPlayer(this).PlayAudioLocalized(soundFileName);
        }
    }

    public void ShowMatchEffect()
    {

    }

    /// <summary>
    /// Relies on _Ready having run, since the texture and background nodes are fetched there.
    /// </summary>
    public void SetupMatchItem(uint qe, PlaceDefinition placeDef, Vector2 size, Vector2 position, bool onRight = false)
    {
        isOnRight = onRight;
        RectSize = RectMinSize = size;
        RectPosition = position;
        placeDefinition = placeDef;

        SetBacground(qe);

        string resourceFolder = Utils.GetResourceName(qe);
        // A flag is drawn on the flag pole's texture and the main texture is cleared; any other
        // element goes to the main texture, so only one image shows.
        if (qe == (uint)QuizElementEnum.flag)
        {
            mainTexture.TextureNormal = null;
            // The path is the resources folder, then the element's folder, then the place name as
            // a png file name.
            flagTexture.Texture = GD.Load<Texture>($"res://resources/{resourceFolder}{placeDefinition.GetNameAsFileName(".png")}");
        }
        else
        {
            mainTexture.TextureNormal = GD.Load<Texture>($"res://resources/{resourceFolder}{placeDefinition.GetNameAsFileName(".png")}");
            flagTexture.Texture = null;
        }
    }

    private BackgroundType GetBackgroundType(uint qe)
    {
        // Countries get the solid gray background and flags get the flag pole; other elements use
        // the place's own background type.
        if (qe == (uint)QuizElementEnum.country)
        {
            return BackgroundType.Solid;
        }
        if (qe == (uint)QuizElementEnum.flag)
        {
            return BackgroundType.FlagPole;
        }
        return placeDefinition.GetBackgroundType();
    }

    private void SetBacground(uint qe)
    {
        // All four are hidden first so that only one shows; a type outside these four leaves none
        // visible.
        bgSand.Visible = bgFlagPole.Visible = false;
        bgGrass.Visible = bgGray.Visible = false;
        BackgroundType backgroundType = GetBackgroundType(qe);
        if (backgroundType == BackgroundType.Solid)
        {
            bgGray.Visible = true;
            return;
        }
        if (backgroundType == BackgroundType.Grass)
        {
            bgGrass.Visible = true;
            return;
        }
        if (backgroundType == BackgroundType.Sand)
        {
            bgSand.Visible = true;
            return;
        }
        if (backgroundType == BackgroundType.FlagPole)
        {
            bgFlagPole.Visible = true;
            return;
        }
    }

    public bool IsPointInside(Vector2 point)
    {
        Rect2 rect = GetGlobalRect();
        if (isOnRight)
        {
            rect.Size *= resizeVector;
        }
        return rect.HasPoint(point);
    }

    public void SetMatchId(int id)
    {
        matchId = id;
    }

    public int GetMatchId()
    {
        return matchId;
    }

    public bool IsAlreadyMatched()
    {
        return isMatched;
    }

    public void SetMatched(bool value = true)
    {
        isMatched = value;
    }

    public bool CanBeDragged()
    {
        return true;
    }

    public Vector2 GetConnectorPosition()
    {
        // Left items connect 5 px inside their right edge and right items 5 px inside their left
        // edge, both at mid height, so lines run between the facing edges. For example, a 135 px
        // left item at (0, 100) gives (130, 167.5).
        connectorPosition = RectGlobalPosition;
        connectorPosition.x += isOnRight ? 5 : RectSize.x - 5;
        connectorPosition.y += RectSize.y / 2;
        return connectorPosition;
    }
}
