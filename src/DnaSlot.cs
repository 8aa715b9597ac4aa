/*
 * Marks an open position on the DNA grid that pieces can link to and that animates while a piece
 * is dragged. InitData activates it and places it under a parent at a canvas position. Its
 * feedbacks start on OnDnaPiecePicked and stop on OnDnaPieceReleased or OnDnaPiecePlaced, and each
 * handler skips when no feedback component is assigned.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using System.Collections.Generic;
using UnityEngine;

public class DnaSlot : MonoBehaviour
{
    private RectTransform rt;
    private DnaPiece[] connectedPieces;
    private EventManager eventManager;

    [SerializeField] private RectTransform frameRt;
    [SerializeField] private MMFeedbacks feedbacks;
    [SerializeField] private List<GameObject> connections;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        // One entry per side, filled only through ConnectPiece.
        connectedPieces = new DnaPiece[4];

        eventManager = AppController.Instance.GetEventManager();
        eventManager.Subscribe<OnDnaPiecePicked>(OnDnaPiecePicked);
        eventManager.Subscribe<OnDnaPieceReleased>(OnDnaPieceReleased);
        eventManager.Subscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
    }

    private void OnDestroy()
    {
        if (eventManager != null)
        {
            eventManager.Unsubscribe<OnDnaPiecePicked>(OnDnaPiecePicked);
            eventManager.Unsubscribe<OnDnaPieceReleased>(OnDnaPieceReleased);
            eventManager.Unsubscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        }
    }

    public void InitData(RectTransform parent, Vector2 canvasPosition)
    {
        gameObject.SetActive(true);
        rt.SetParent(parent, false);
        rt.anchoredPosition = canvasPosition;
    }

    /// <summary>
    /// Records the link only on the slot; DnaPiece.ConnectSlot passes the mirrored side, so piece
    /// side 0 arrives here as 2.
    /// </summary>
    public void ConnectPiece(int i, DnaPiece pieceToConnect)
    {
        connectedPieces[i] = pieceToConnect;
        connections[i].SetActive(true);
    }

    private void OnDnaPiecePicked(OnDnaPiecePicked eventData)
    {
        if (feedbacks != null)
        {
            feedbacks.PlayFeedbacks();
        }
    }

    private void OnDnaPieceReleased(OnDnaPieceReleased eventData)
    {
        if (feedbacks != null)
        {
            feedbacks.StopFeedbacks();
        }
    }

    private void OnDnaPiecePlaced(OnDnaPiecePlaced eventData)
    {
        if (feedbacks != null)
        {
            feedbacks.StopFeedbacks();
        }
    }

    public DnaPiece[] GetConnectedPieces()
    {
        return connectedPieces;
    }

    public Vector2 GetPosition()
    {
        return rt.anchoredPosition;
    }

    /// <summary>
    /// Scales only the frame uniformly, leaving the slot's own transform and position unchanged.
    /// </summary>
    public void SetScale(float value)
    {
        frameRt.localScale = new Vector3(value, value, value);
    }
}
