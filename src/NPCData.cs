/*
 * Asset holding an NPC's numeric id, display name and icon.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NPCData", menuName = "Deflector/NPCData", order = 3)]
public class NPCData : ScriptableObject
{
    public int npcId;
    public string npcName;
    public Sprite npcIcon;
}
