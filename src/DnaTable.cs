/*
 * Holds the DNA grid of pieces and slots and lets the player pan it across the canvas. The grid is
 * built once, on the first OnWorldLoaded with a non-zero width and height, and building it asks
 * DnaManager for the central piece. Even rows sit half a cell to the right. While the DNA pause UI
 * is open, Update pans the table either by controller aim or by easing toward a mouse drag.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DnaTable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private InputManager inputManager;

    private RectTransform rt;
    private RectTransform canvasRt;

    private Vector2Int centerCell;
    /// <summary>
    /// Holds the table-local position of cell (0,0), offset so that the whole grid is centred on
    /// the table.
    /// </summary>
    private Vector2 centerPosition;
    private Vector2 mouseCanvasPos;
    private Canvas canvas;
    [SerializeField]
    private int width;
    [SerializeField]
    private int height;
    [SerializeField]
    private Vector2 cellSize;
    private bool canMove;
    /// <summary>
    /// This is the cursor position minus the table position at press time, so the grabbed point
    /// stays under the cursor instead of the table snapping to it.
    /// </summary>
    private Vector2 dragOffset;
    private EventManager eventManager;
    private bool initialized;

    private DnaPiece[,] pieces;
    private DnaSlot[,] slots;

    private void Awake()
    {
        inputManager = AppController.Instance.GetInputManager();
        eventManager = AppController.Instance.GetEventManager();
        eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
    }

    void Start()
    {
        rt = GetComponent<RectTransform>();
        canvas = RunManager.Instance.GetUIManager().GetUICanvas();
        canvasRt = canvas.GetComponent<RectTransform>();
    }

    void Update()
    {
        if (RunManager.Instance.GetUIManager().GetPauseUI().GetDnaUI().IsEnabled())
        {
            CheckMovement();
        }
    }

    private void OnDestroy()
    {
        if (eventManager != null)
        {
            eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        }
    }

    private void InitGrid()
    {
        // With width or height at 0 nothing is built and initialized stays false, so the next
        // world load tries again.
        if(width != 0 && height != 0)
        {
            pieces = new DnaPiece[width, height];
            slots = new DnaSlot[width, height];
            // Example: width 5 and cellSize.x 100 give (500 - 100) / -2 = -200, which puts columns
            // 0 to 4 at -200 to 200.
            float x = (cellSize.x * width - cellSize.x) / -2;
            float y = (cellSize.y * height - cellSize.y) / -2;
            centerPosition = new Vector2(x, y);
            centerCell = new Vector2Int(width / 2, height / 2);
            DnaManager.Instance.CreateCentralPiece(centerCell);
            initialized = true;
        }
    }

    /// <summary>
    /// Returns a position relative to the table, not the canvas. Example with cellSize (100, 100)
    /// on a 5 by 5 grid: cell (0, 0) gives (-150, -200) after the half-cell shift, and cell (0, 1)
    /// stays at (-200, -100).
    /// </summary>
    public Vector2 GetCellCanvasPosition(int x, int y)
    {
        Vector2 halfCell = new Vector2(cellSize.x, 0) * 0.5f;
        Vector2 position = centerPosition + new Vector2(x, y) * cellSize;
        if (y % 2 == 0)
        {
            position += halfCell;
        }
        return position;
    }

    /// <summary>
    /// Inverts GetCellCanvasPosition for a canvas point after removing the table's anchored
    /// position. Adding half a cell before flooring rounds to the nearest row. Even rows skip that
    /// on x because their cells already sit half a cell right. Example with the table at the
    /// origin: (-150, -200) gives row 0 and column 0. The result may fall outside the grid, which
    /// IsInside checks.
    /// </summary>
    public Vector2Int GetCellXY(Vector2 canvasPosition)
    {
        Vector2 tablePos = rt.anchoredPosition;
        Vector2 halfCell = cellSize * 0.5f;
        int rowCell = Mathf.FloorToInt((canvasPosition - tablePos - centerPosition + halfCell).y / cellSize.y);
        int colCell;
        if (rowCell % 2 == 0)
        {
            colCell = Mathf.FloorToInt((canvasPosition - tablePos - centerPosition).x / cellSize.x);
        }
        else
        {
            colCell = Mathf.FloorToInt((canvasPosition - tablePos - centerPosition + halfCell).x / cellSize.x);
        }
        return new Vector2Int(colCell, rowCell);
    }

    /// <summary>
    /// Linear scan. A piece that is not on the grid also yields (0, 0), the same as a piece placed
    /// in that cell.
    /// </summary>
    public Vector2Int GetCellXY(DnaPiece piece)
    {
        for(int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                if (pieces[i, j] == piece)
                {
                    return new Vector2Int(i, j);
                }
            }
        }

        return Vector2Int.zero;
    }

    public bool IsInside(Vector2Int cellPos)
    {
        if (cellPos.x >= 0 && cellPos.y >= 0 && cellPos.x < width && cellPos.y < height)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// There is no bounds check, unlike GetPiece, and an existing piece in the cell is overwritten.
    /// </summary>
    public void PlacePiece(int x, int y, DnaPiece pieceToPlace)
    {
        pieces[x, y] = pieceToPlace;
        pieceToPlace.SetIsPlaced(true);
    }

    public void PlaceSlot(int x, int y, DnaSlot slotToPlace)
    {
        slots[x, y] = slotToPlace;
    }

    public DnaPiece GetPiece(int x, int y)
    {
        if(x >= 0 && y >= 0 && x < width && y < height)
        {
            return pieces[x, y];
        }
        else
        {
            return null;
        }
    }

    public DnaSlot GetSlot(int x, int y)
    {
        if (x >= 0 && y >= 0 && x < width && y < height)
        {
            return slots[x, y];
        }
        else
        {
            return null;
        }
    }

    public void DestroySlot(DnaSlot slotToDestroy)
    {
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                // Only the slot's GameObject is destroyed; the array entry remains. break leaves
                // just the inner loop, so the scan goes on through later columns.
                if (slots[i, j] == slotToDestroy)
                {
                    Destroy(slots[i, j].gameObject);
                    break;
                }
            }
        }
    }

    private void CheckMovement()
    {
        if (AppController.Instance.GetInputManager().UsingController())
        {
            Vector2 position = rt.localPosition;
            position.x = position.x + inputManager.GetInputMap("Menu").FindAction("Aim").ReadValue<Vector2>().x * 5;
            position.y = position.y + inputManager.GetInputMap("Menu").FindAction("Aim").ReadValue<Vector2>().y * 5;
            // Each axis moves only while its new value stays within half the canvas size on either
            // side of the centre.
            if (position.x > canvasRt.sizeDelta.x / -2 && position.x < canvasRt.sizeDelta.x / 2)
            {
                rt.localPosition = new Vector2(position.x, rt.localPosition.y);
            }
            if (position.y > canvasRt.sizeDelta.y / -2 && position.y < canvasRt.sizeDelta.y / 2)
            {
                rt.anchoredPosition = new Vector3(rt.localPosition.x, position.y);
            }
        }
        else
        {
            // The target follows the cursor only during a drag. After release the last target is
            // kept, so the table keeps easing toward it.
            if (canMove)
            {
                mouseCanvasPos = PositionConverter.ScreenToCanvasPosition(canvas, Input.mousePosition);
            }
            // A factor of 0.03 covers 3% of the remaining distance each frame: 100 units away, the
            // table moves 3.
            Vector2 mouseMove = Vector2.Lerp(rt.anchoredPosition, mouseCanvasPos - dragOffset, 0.03f);

            if (mouseMove.x > canvasRt.sizeDelta.x / -2 && mouseMove.x < canvasRt.sizeDelta.x / 2)
            {
                rt.anchoredPosition = new Vector3(mouseMove.x, rt.anchoredPosition.y);
            }
            if (mouseMove.y > canvasRt.sizeDelta.y / -2 && mouseMove.y < canvasRt.sizeDelta.y / 2)
            {
                rt.anchoredPosition = new Vector3(rt.anchoredPosition.x, mouseMove.y);
            }
        }
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        if (!initialized)
        {
            InitGrid();
        }
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
        mouseCanvasPos = PositionConverter.ScreenToCanvasPosition(canvas, Input.mousePosition);
        dragOffset = mouseCanvasPos - rt.anchoredPosition;
        canMove = true;
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
        canMove = false;
    }

    public RectTransform GetRectTransform()
    {
        return rt;
    }

    public DnaPiece[,] GetPieces()
    {
        return pieces;
    }

    public DnaSlot[,] GetSlots()
    {
        return slots;
    }

    public Vector2 GetCellSize()
    {
        return cellSize;
    }

    public int GetWidth() { 
        return width;
    }

    public int GetHeight() { 
        return height;
    }

    public bool IsMoving()
    {
        return canMove;
    }
}
