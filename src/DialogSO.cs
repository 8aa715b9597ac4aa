/*
 * Data asset for one dialog: the speaker name key, the portrait, the dialog blocks, and an insight
 * pair in which -1 marks no insight.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewDialog", menuName = "Deflector/Dialog", order = 2)]
public class DialogSO : ScriptableObject
{
    public string characterNameKey;
    public Sprite characterImage;
    public List<DialogBlock> dialogBlocks;
    [Tooltip("Values of the insight. Leave in -1 if no insight")]
    public Vector2 insight = new Vector2(-1,-1);
}
