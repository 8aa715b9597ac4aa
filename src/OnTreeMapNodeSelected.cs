/*
 * Announces a tree map selection change, carrying both the previously selected node and the newly
 * selected one.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnTreeMapNodeSelected : Dorradex.Managers.Event
{
    public TreeMapNode OldNode;
    public TreeMapNode NodeSelected;

    public OnTreeMapNodeSelected(TreeMapNode oldNode, TreeMapNode nodeSelected)
    {
        OldNode = oldNode;
        NodeSelected = nodeSelected;
    }
}
