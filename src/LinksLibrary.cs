/*
 * ScriptableObject asset holding link strings that are edited in the Inspector, plus a lookup that
 * returns the one for a given LinkType.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu adds an entry to the editor's Create menu for making this asset; order sets
/// where it appears in that menu.
/// </summary>
[CreateAssetMenu(fileName = "LinkLibrary", menuName = "Deflector/LinkLibrary", order = 10)]
public class LinksLibrary : ScriptableObject
{
    public string twitter;
    public string instagram;
    public string companyWeb;
    public string gameWeb;
    public string whishlist;
    public string reddit;
    public string youtube;
    public string linkdn;
    public string discord;

    /// <summary>
    /// Each LinkType case returns its field, and any value without a case falls to default and
    /// returns an empty string instead of throwing.
    /// </summary>
    public string ReturnLink(LinkType linkType)
    {
        switch(linkType)
        {
            case LinkType.Twitter:
                return twitter;
            case LinkType.Insta:
                return instagram;
            case LinkType.CompanyWeb:
                return companyWeb;
            case LinkType.GameWeb:
                return gameWeb;
            case LinkType.Whishlist:
                return whishlist;
            case LinkType.Reddit:
                return reddit;
            case LinkType.YouTube:
                return youtube;
            case LinkType.Linkdn:
                return linkdn;
            case LinkType.Discord:
                return discord;
            default:
                return "";
        }
    }
}
