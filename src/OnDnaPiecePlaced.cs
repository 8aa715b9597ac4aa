/*
 * Signals that a DNA piece was placed, carrying the placed piece.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDnaPiecePlaced : Dorradex.Managers.Event
{
    public DnaPiece PlacedPiece;

    public OnDnaPiecePlaced(DnaPiece placedPiece)
    {
        PlacedPiece = placedPiece;
    }
}
