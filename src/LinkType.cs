/// <summary>
/// Outside link the menu can open.
/// </summary>
public enum LinkType
{
    Twitter,
    Insta,
    CompanyWeb,
    GameWeb,
    Whishlist,
    Reddit,
    YouTube,
    Linkdn,
    Discord
}
