/// <summary>
/// Lowercases the name, turns spaces and hyphens into underscores and appends ext, so "Ice-Cream
/// Cone" with ".png" gives "ice_cream_cone.png".
/// </summary>
public class StringUtils
{
    public static string ConvertToFileName(string name, string ext)
    {
        return name.ToLower().Replace(' ', '_').ToLower().Replace('-', '_') + ext;
    }
}
