/// <summary>
/// Text style whose font the current font package returns.
/// </summary>
public enum TextStyle
{
    Text
}
