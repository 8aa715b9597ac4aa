/*
 * Runs one draggable piece of the DNA grid UI. Awake caches the table and stat library, allocates
 * four side links and subscribes to placement events. InitData, or InitCentralData, which attaches
 * no Skill, picks a frame by skill type and opens provisional slots. Until SetIsPlaced(true),
 * dragging moves the piece and releasing hands it to DnaManager.PlacePieceToTable; after that,
 * pointer presses go to the table. Pieces link to each other or to DnaSlot objects through
 * mirrored side indices, and alteration pieces recount occupied neighbour cells after each
 * placement.
 */
using Dorradex.Managers;
using Localization;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DnaPiece : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private EventManager eventManager;
    private RectTransform rt;
    private GeneralLibrary generalLibrary;
    private DnaTable table;
    private bool isPlaced;
    private Skill skill;
    /// <summary>
    /// Linked neighbour for each side; other pieces write into this array through
    /// GetConnectedPieces when they connect to this one.
    /// </summary>
    private DnaPiece[] connectedPieces;
    /// <summary>
    /// Alteration pieces stop recounting once this many of their eight neighbouring cells are
    /// occupied.
    /// </summary>
    private int countToClose = 5;
    /// <summary>
    /// Frame image chosen during initialization; it stays null when InitData gets a SkillType.None
    /// asset.
    /// </summary>
    private Image frame;
    private int closeCount;
    private bool moving;

    [SerializeField] private RectTransform frameRt;
    [SerializeField] private LocalizeTM info;
    [SerializeField] private List<GameObject> provSlots;
    [SerializeField] private List<GameObject> connections;
    [Header("SKILL")]
    [SerializeField] private Image skillFrame;
    [SerializeField] private Image skillIcon;
    [Header("STAT")]
    [SerializeField] private Image statFrame;
    [SerializeField] private Image statIcon;
    [Header("ALTERATION")]
    [SerializeField] private CanvasGroup alterationCG;
    [SerializeField] private Image alterationFrame;
    [SerializeField] private Image alterationIcon;
    [SerializeField] private Image alterationTypeIcon;
    [SerializeField] private GameObject alterationRange;
    [SerializeField] private GameObject count;
    [SerializeField] private TextMeshProUGUI countText;
    [SerializeField] private Sprite alterationFrameEnabled;
    [SerializeField] private Color alterationActive;
    [SerializeField] private Color alterationClosed;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        generalLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary();
        table = DnaManager.Instance.GetDnaTable();
        connectedPieces = new DnaPiece[4];

        eventManager = AppController.Instance.GetEventManager();
        eventManager.Subscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
    }

    private void OnDestroy()
    {
        if (eventManager)
        {
            eventManager.Unsubscribe<OnDnaPiecePlaced>(OnDnaPiecePlaced);
        }
    }

    public void InitCentralData()
    {
        frame = skillFrame;
        frame.gameObject.SetActive(true);
        InitSlots(4, true);
    }

    public void InitData(SkillSO skillSO)
    {
        if (skillSO.type != SkillType.None)
        {
            DnaUIController dnaUI = RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI();
            skill = gameObject.AddComponent<Skill>();
            skill.InitData(skillSO, this);

            alterationIcon.sprite = statIcon.sprite = skillIcon.sprite = skill.GetIcon();
            if (skill.GetIcon() == null)
            {
                skillIcon.gameObject.SetActive(false);
                alterationIcon.gameObject.SetActive(false);
                info.gameObject.SetActive(true);
                info.SetLocalizationKey(skill.GetSkillNameKey());
            }

            if (skillSO.type == SkillType.Alteration)
            {
                frame = alterationFrame;
                alterationTypeIcon.sprite = dnaUI.GetAlterationTypeIcon(skill.GetAlterationFamily());
            }
            else if (skillSO.type == SkillType.Stat)
            {
                frame = statFrame;
                statIcon.color = dnaUI.GetMutationFamilyColor(skill.GetMutationFamily());
                InitSlots(4, false);
            }
            else
            {
                frame = skillFrame;
                skillFrame.color = dnaUI.GetMutationFamilyColor(skill.GetMutationFamily());
                InitSlots(4, false);
            }

            frame.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Opens provisional slots in random order: numbers[1] always, and outside the tutorial also
    /// numbers[0] plus each index from 2 to slotsToCreate-1, either by chance or always with
    /// forceNumSlots. In the tutorial the list stays unshuffled, so only provSlots[1] opens.
    /// slotsToCreate must not exceed 4, the list's length.
    /// </summary>
    public void InitSlots(int slotsToCreate, bool forceNumSlots)
    {
        List<int> numbers = new List<int> { 0, 1, 2, 3 };
        if (!AppController.Instance.IsTutorial())
        {
            numbers.Shuffle();
        }

        provSlots[numbers[1]].SetActive(true);
        if (!AppController.Instance.IsTutorial())
        {
            provSlots[numbers[0]].SetActive(true);
            for (int i = 2; i < slotsToCreate; i++)
            {
                // Range(0, 100) yields 0 to 99, so a slotProb of 30 passes on the 30 values 0 to
                // 29.
                if (UnityEngine.Random.Range(0, 100) < generalLibrary.pieceGenerator.slotProb || forceNumSlots)
                {
                    provSlots[numbers[i]].SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the Skill component with one that DnaManager builds from the same id and type. The
    /// old reference is kept first because the field is overwritten before Destroy runs.
    /// </summary>
    public void CreateSkill()
    {
        Skill tempSkill = skill;

        skill = DnaManager.Instance.CreateSkill(skill.GetId(), skill.GetSkillType(), this);

        Destroy(tempSkill);
    }

    public void CopySlotConnections(DnaPiece[] piecesToConnect)
    {
        for (int i = 0; i < piecesToConnect.Length; i++)
        {
            if (piecesToConnect[i] != null)
            {
                ConnectPiece(i, piecesToConnect[i]);
            }
        }
    }

    /// <summary>
    /// Links both ways using opposite sides, 0 with 2 and 1 with 3: connecting on side 1 also sets
    /// the other piece's side 3 in its live arrays.
    /// </summary>
    public void ConnectPiece(int i, DnaPiece pieceToConnect)
    {
        connectedPieces[i] = pieceToConnect;
        connections[i].SetActive(true);

        int connectingSlot = i < 2 ? i + 2 : i - 2;
        pieceToConnect.GetConnectedPieces()[connectingSlot] = this;
        pieceToConnect.GetConnections()[connectingSlot].SetActive(true);
    }

    /// <summary>
    /// Only this piece's line is shown; the link itself is stored on the slot under the mirrored
    /// side.
    /// </summary>
    public void ConnectSlot(int i, DnaSlot slotToConnect)
    {
        connections[i].SetActive(true);
        int connectingSlot = i < 2 ? i + 2 : i - 2;
        slotToConnect.ConnectPiece(connectingSlot, this);
    }

    public void DisableAllProvSlots()
    {
        foreach (GameObject provSlot in provSlots)
        {
            provSlot.SetActive(false);
        }
    }

    /// <summary>
    /// Recounts the occupied neighbour cells of an alteration piece on each placement. Once the
    /// count reaches countToClose, the early return freezes the count and its visuals.
    /// </summary>
    private void OnDnaPiecePlaced(OnDnaPiecePlaced eventData)
    {
        if (closeCount >= countToClose)
        {
            return;
        }

        if (skill != null && skill.GetSkillType() == SkillType.Alteration)
        {
            List<Vector2Int> closePieces = GetClosePieces();
            // Reset first so each event recomputes the total instead of adding to it; with no
            // occupied neighbour, the text and frame are left unchanged.
            closeCount = 0;
            for (int i = 0; i < closePieces.Count; i++)
            {
                if (DnaManager.Instance.GetDnaTable().GetPiece(closePieces[i].x, closePieces[i].y) != null)
                {
                    closeCount++;
                    // Rewritten on each hit, so it ends on the final total; with 3 occupied
                    // neighbours it shows 3/5, with the part after the color tag tinted.
                    countText.text = closeCount.ToString() + "<color=#FFF000>/" + countToClose.ToString();

                    if (closeCount == 1)
                    {
                        frame.sprite = alterationFrameEnabled;
                        alterationCG.alpha = 1;
                        frame.color = alterationActive;
                        count.SetActive(true);
                    }

                    // At the limit, for example the fifth occupied neighbour, the frame turns the
                    // closed colour and the counter hides.
                    if (closeCount >= countToClose)
                    {
                        frame.color = alterationClosed;
                        count.SetActive(false);
                    }
                }
            }
        }
    }

    #region EventSystem
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!isPlaced)
        {
            // OnDrag adds eventData.delta to the position, so zeroing it keeps this event data
            // from moving the piece. The coroutine stop cancels a pending info popup, and each
            // DnaSlot plays its feedbacks on the published event.
            eventData.delta = Vector2.zero;
            StopAllCoroutines();
            AppController.Instance.GetEventManager().Publish(new OnDnaPiecePicked());
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isPlaced)
        {
            // Pointer delta is in screen pixels; dividing by the canvas scale factor gives
            // anchored units, so with a factor of 2 a 10-pixel move shifts the piece 5.
            AddPosition(eventData.delta / RunManager.Instance.GetUIManager().GetUICanvas().scaleFactor);
            DnaManager.Instance.ActivateSlot();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!isPlaced)
        {
            StopAllCoroutines();
            HidePieceInfo();
            moving = true;
        }
        else
        {
            table.OnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!isPlaced)
        {
            DnaManager.Instance.PlacePieceToTable(this);
            moving = false;
        }
        else
        {
            table.OnPointerUp(eventData);
        }

        SetScale(1f);
        alterationRange.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        // No hover effects while the table moves, for pieces without a Skill, or during this
        // piece's own drag.
        if (table.IsMoving() || skill == null || moving)
            return;

        // WaitForSecondsRealtime ignores Time.timeScale, so the half-second delay still elapses
        // when time is scaled to zero.
        StartCoroutine(ShowPieceInfoDelay(.5f));
        SetScale(1.15f);
        if(skill.GetSkillType() == SkillType.Alteration)
        {
            alterationRange.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        StopAllCoroutines();
        HidePieceInfo();
        SetScale(1f);
        alterationRange.SetActive(false);
    }
    #endregion

    private IEnumerator ShowPieceInfoDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        ShowPieceInfo();
    }

    private void ShowPieceInfo()
    {
        RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI().ShowPieceInfo(this);
    }

    private void HidePieceInfo()
    {
        RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI().HidePieceInfo();
    }

    /// <summary>
    /// With worldPositionStays false the new parent does not adjust local values, so canvasPosition
    /// is read in that parent's anchored space; with no parent, the current parent is kept.
    /// </summary>
    public void SetPosition(Vector2 canvasPosition, RectTransform parent = null)
    {
        if (parent != null)
        {
            rt.SetParent(parent, false);
        }
        rt.anchoredPosition = canvasPosition;
    }

    private void AddPosition(Vector2 position)
    {
        rt.anchoredPosition += position;
    }

    public Vector3 GetPosition()
    {
        return rt.anchoredPosition;
    }

    public List<GameObject> GetSlots()
    {
        return provSlots;
    }

    public Skill GetSkill()
    {
        return skill;
    }

    public MutationFamily GetMutationFamily()
    {
        if (skill != null)
            return skill.GetMutationFamily();

        return MutationFamily.None;
    }
     
    private void SetScale(float value)
    {
        frameRt.localScale = new Vector3(value, value, value);
    }

    /// <summary>
    /// Returns the array itself, which ConnectPiece relies on to write the mirrored link into
    /// another piece.
    /// </summary>
    public DnaPiece[] GetConnectedPieces()
    {
        return connectedPieces;
    }

    public List<GameObject> GetConnections()
    {
        return connections;
    }

    public void SetIsPlaced(bool placed)
    {
        isPlaced = placed;
    }

    /// <summary>
    /// Lists the eight surrounding cells: same column two rows up and down, same row one column
    /// either side, and two cells each one row up and down whose columns shift with row parity. At
    /// (3,4), an even row, the offset is 1, giving (3,6), (3,5), (4,5), (2,4), (4,4), (3,3), (4,3)
    /// and (3,2). Off-table cells are not filtered.
    /// </summary>
    public List<Vector2Int> GetClosePieces()
    {
        Vector2Int actualPosition = DnaManager.Instance.GetDnaTable().GetCellXY(this);
        List<Vector2Int> closePieces = new List<Vector2Int>();

        int offset = actualPosition.y % 2 == 0 ? 1 : 0;

        closePieces.Add(new Vector2Int(actualPosition.x, actualPosition.y + 2));
        closePieces.Add(new Vector2Int(actualPosition.x - 1 + offset, actualPosition.y + 1));
        closePieces.Add(new Vector2Int(actualPosition.x + offset, actualPosition.y + 1));
        closePieces.Add(new Vector2Int(actualPosition.x - 1, actualPosition.y));
        closePieces.Add(new Vector2Int(actualPosition.x + 1, actualPosition.y));
        closePieces.Add(new Vector2Int(actualPosition.x - 1 + offset, actualPosition.y - 1));
        closePieces.Add(new Vector2Int(actualPosition.x + offset, actualPosition.y - 1));
        closePieces.Add(new Vector2Int(actualPosition.x, actualPosition.y - 2));

        return closePieces;
    }

    public int GetClosePiecesCount()
    {
        return closeCount;
    }
}
