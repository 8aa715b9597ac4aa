/*
 * Runs the DNA mutation flow: it builds mutation choices from skill assets loaded out of
 * Resources, keeps the chosen one as the pending piece, and places pieces and slots on a DnaTable
 * grid. Choice pieces are created hidden in possiblePieces and offered through the selection UI.
 * CreateDnaPiece(DnaPiece) turns the picked one into virtualPiece and destroys the rest. While
 * that piece is moved, ActivateSlot highlights the slot under it, and PlacePieceToTable snaps it
 * into the slot or sends it back. Placed pieces get their Skill through CreateSkill, which reuses
 * instances kept in createdSkills. Start must run before any of this, because it creates the lists
 * and loads the asset arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorradex.Managers
{
    /// <summary>
    /// Scene singleton that other code reaches through Instance, which Awake sets.
    /// </summary>
    public class DnaManager : MonoBehaviour
    {
        private PauseUIController pauseUI;
        private GeneralLibrary generalLibrary;
        private SkillSO[] neutralSkillSOs;
        private SkillSO[] alterationSkillSOs;
        private SkillSO[] statSkillSOs;
        /// <summary>
        /// Every Skill spawned so far; non-stat skills are looked up here by id and type and
        /// reused.
        /// </summary>
        private List<Skill> createdSkills;
        /// <summary>
        /// The piece currently awaiting placement, or null; HasPieceToPlace and ActivateSlot read
        /// it.
        /// </summary>
        private DnaPiece virtualPiece;
        /// <summary>
        /// Hidden choice pieces still waiting for the player to pick one.
        /// </summary>
        private List<DnaPiece> possiblePieces;
        /// <summary>
        /// Slots enlarged as placement highlights, so the next ActivateSlot call can shrink them
        /// back.
        /// </summary>
        private List<DnaSlot> activatedSlots;
        [SerializeField] private Transform pieceRoot;
        [SerializeField] private DnaTable table;
        /// <summary>
        /// Local position where new or rejected pieces are put back.
        /// </summary>
        [SerializeField] private RectTransform initPos;
        [SerializeField] private MutationSelectUIController pieceSelection;
        [SerializeField] private GameObject piecePrefab;
        [SerializeField] private GameObject slotPrefab;
        private static DnaManager _Instance;

        /// <summary>
        /// Keeps the first instance and destroys the GameObject of any later duplicate.
        /// </summary>
        private void Awake()
        {
            if (_Instance != null && _Instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            _Instance = this;
        }

        /// <summary>
        /// Every list and skill array used by the other methods is created here, so calling them
        /// before Start hits null fields.
        /// </summary>
        private void Start()
        {
            createdSkills = new List<Skill>();
            possiblePieces = new List<DnaPiece>();
            activatedSlots = new List<DnaSlot>();
            generalLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary();

            neutralSkillSOs = Resources.LoadAll<SkillSO>("Skills/Neutral");
            alterationSkillSOs = Resources.LoadAll<SkillSO>("Skills/Alteration");
            statSkillSOs = Resources.LoadAll<SkillSO>("Skills/Stat");

            pauseUI = RunManager.Instance.GetUIManager().GetPauseUI();
        }

        /// <summary>
        /// Each choice draws an unlocked Neutral skill whose family matches; at most one choice per
        /// call can roll into the Special family. A choice with no matching id is skipped, so fewer
        /// than numChoices pieces can appear, e.g. numChoices 2 with one Special roll on the first
        /// pass gives one Special and one family piece.
        /// </summary>
        public void CreateBaseMutationChoices(MutationFamily family, int numChoices = 2)
        {
            bool hasPerformedSpecialMutation = false;

            List<int> addedIds = new List<int>();

            for (int i = 0; i < numChoices; i++)
            {
                // Only Neutral skills are drawn here; type never changes inside the loop.
                SkillType type = SkillType.Neutral;
                MutationFamily assignedFamily = family;

                // Once a Special conversion has happened, the short-circuit stops any further
                // rolls in this call.
                if (!hasPerformedSpecialMutation && ConvertToSpecialMutation())
                {
                    assignedFamily = MutationFamily.Special;
                    hasPerformedSpecialMutation = true;
                }

                List<int> unlockedIds = AppController.Instance.GetProgressionManager().GetUnlockedSkills(type);
                SkillSO[] skillSOs = GetSkillSOs(type);

                List<int> possibleIds = new List<int>();

                for (int j = 0; j < skillSOs.Length; j++)
                {
                    if (unlockedIds.Contains(skillSOs[j].id) && skillSOs[j].mutationFamily == assignedFamily)
                    {
                        possibleIds.Add(skillSOs[j].id);
                    }
                }

                if (possibleIds != null && possibleIds.Count > 0)
                {
                    DnaPiece newPiece = Instantiate(piecePrefab, pieceRoot).GetComponent<DnaPiece>();

                    int selectedId = 0;
                    // Up to ten random draws try to avoid an id already offered in this call; if
                    // all ten repeat, the last draw is kept, so with a single possible id both
                    // choices show it.
                    for (int j = 0; j < 10; j++)
                    {
                        selectedId = possibleIds[Random.Range(0, possibleIds.Count)];

                        if (!addedIds.Contains(selectedId)) break;
                    }
                    newPiece.InitData(GetSkillSO(selectedId, type));

                    newPiece.SetPosition(initPos.localPosition);
                    // Stays hidden until picked through CreateDnaPiece(DnaPiece).
                    newPiece.gameObject.SetActive(false);

                    pieceSelection.CreateMutationChoice(newPiece);
                    possiblePieces.Add(newPiece);

                    // The id read back from the piece is what later draws compare against.
                    addedIds.Add(newPiece.GetSkill().GetId());
                }
            }

            // The DNA screen opens even if no choice could be built.
            pauseUI.Enable(PauseScreen.DNA);
        }

        /// <summary>
        /// Shuffles the unlocked stat ids and takes the first numChoices, so choices are distinct
        /// with no family filter or Special roll; with only one id unlocked, one piece appears.
        /// </summary>
        public void CreateStatMutationChoices(int numChoices = 2)
        {
            List<int> statSkills = AppController.Instance.GetProgressionManager().GetUnlockedSkills(SkillType.Stat);
            statSkills.Shuffle();

            for (int i = 0; i < numChoices; i++)
            {
                if (statSkills != null && i < statSkills.Count)
                {
                    DnaPiece newPiece = Instantiate(piecePrefab, pieceRoot).GetComponent<DnaPiece>();

                    newPiece.InitData(GetSkillSO(statSkills[i], SkillType.Stat));
                    newPiece.SetPosition(initPos.localPosition);
                    newPiece.gameObject.SetActive(false);

                    pieceSelection.CreateMutationChoice(newPiece);
                    possiblePieces.Add(newPiece);
                }
            }

            pauseUI.Enable(PauseScreen.DNA);
        }

        /// <summary>
        /// Seeds the table: the central piece goes at cellPos, slots open around it, then
        /// alteration pieces are placed at fixed offsets from it.
        /// </summary>
        public void CreateCentralPiece(Vector2Int cellPos)
        {
            Vector2 pos = table.GetCellCanvasPosition(cellPos.x, cellPos.y);

            DnaPiece newPiece = Instantiate(piecePrefab).GetComponent<DnaPiece>();

            newPiece.SetPosition(pos, table.GetRectTransform());
            newPiece.InitCentralData();
            table.PlacePiece(cellPos.x, cellPos.y, newPiece);

            PlaceSlots(newPiece, cellPos);

            List<int> unlockedAlterations = new List<int>();

            // A separate list, so removing used ids below leaves the progression manager's list
            // untouched.
            for (int i = 0; i < AppController.Instance.GetProgressionManager().GetUnlockedSkills(SkillType.Alteration).Count; i++)
            {
                unlockedAlterations.Add(AppController.Instance.GetProgressionManager().GetUnlockedSkills(SkillType.Alteration)[i]);
            }

            if (!AppController.Instance.IsTutorial())
            {
                int numAlterationsInRun = AppController.Instance.GetProgressionManager().GetUnlocks().GetInitialAlterations();
                // Four candidate offsets; each is removed once used, so no two alterations share a
                // position.
                List<int> optionIndex = new List<int>() { 0, 1, 2, 3 };

                for (int i = 0; i < numAlterationsInRun; i++)
                {
                    int index = Random.Range(0, optionIndex.Count);
                    int id = -1;

                    switch (optionIndex[index])
                    {
                        case 0:
                            id = CreateRandomAlterationInTable(cellPos.x + 2, cellPos.y + 4, unlockedAlterations);
                            break;
                        case 1:
                            id = CreateRandomAlterationInTable(cellPos.x - 2, cellPos.y - 4, unlockedAlterations);
                            break;
                        case 2:
                            id = CreateRandomAlterationInTable(cellPos.x - 2, cellPos.y + 4, unlockedAlterations);
                            break;
                        case 3:
                            id = CreateRandomAlterationInTable(cellPos.x + 2, cellPos.y - 4, unlockedAlterations);
                            break;
                    }

                    // Removing the placed id keeps later alterations different; -1 means nothing
                    // was placed and is never in the list.
                    if (unlockedAlterations.Contains(id))
                    {
                        unlockedAlterations.Remove(id);
                    }

                    optionIndex.RemoveAt(index);
                }
            }
            else
            {
                // The tutorial places exactly one alteration, at a fixed offset.
                CreateRandomAlterationInTable(cellPos.x + 1, cellPos.y + 3, unlockedAlterations);
            }
        }

        /// <summary>
        /// Creates one alteration piece at the given cell and returns its skill id, or -1 if no
        /// alteration is unlocked. When the caller's list is empty it falls back to the full
        /// unlocked list, so ids can repeat once all have been used; the reassignment does not
        /// change the caller's variable.
        /// </summary>
        private int CreateRandomAlterationInTable(int cellX, int cellY, List<int> unlockedAlterations)
        {
            if (unlockedAlterations.Count == 0)
            {
                unlockedAlterations = AppController.Instance.GetProgressionManager().GetUnlockedSkills(SkillType.Alteration);
            }

            if (unlockedAlterations != null && unlockedAlterations.Count > 0)
            {
                int skillIndex = Random.Range(0, unlockedAlterations.Count);
                int skillId = unlockedAlterations[skillIndex];

                virtualPiece = Instantiate(piecePrefab).GetComponent<DnaPiece>();

                virtualPiece.InitData(GetSkillSO(skillId, SkillType.Alteration));
                virtualPiece.SetPosition(initPos.localPosition, RunManager.Instance.GetUIManager().GetDnaCanvasRt());
                // The table cell position set here is the piece's final position.
                virtualPiece.SetPosition(table.GetCellCanvasPosition(cellX, cellY), table.GetRectTransform());
                // The skill is created before the piece is registered in the table and announced.
                virtualPiece.CreateSkill();

                table.PlacePiece(cellX, cellY, virtualPiece);
                AppController.Instance.GetEventManager().Publish(new OnDnaPiecePlaced(virtualPiece));
                // virtualPiece is only borrowed for this piece, so it is cleared to keep
                // HasPieceToPlace from reporting it; any pending piece held there before the call
                // is overwritten.
                virtualPiece = null;

                return skillId;
            }

            return -1;
        }

        /// <summary>
        /// Non-stat skills reuse the existing instance with the same id and type, reinitialised for
        /// the new piece; stat skills always get a fresh instance, so the same stat can be stacked.
        /// </summary>
        public Skill CreateSkill(int id, SkillType type, DnaPiece piece)
        {
            SkillSO so = GetSkillSO(id, type);

            // First try to re-utilise a skill instance
            Skill skill = null;

            if (so.type != SkillType.Stat)
            {
                for (int i = 0; i < createdSkills.Count; i++)
                {
                    if (createdSkills[i].GetId() == so.id && createdSkills[i].GetSkillType() == so.type)
                    {
                        skill = createdSkills[i];
                        skill.InitData(so, piece);
                    }
                }
            }

            // Otherwise, instantiate a new skill
            if (skill == null)
            {
                // New skills are parented under the player root and recorded for later reuse.
                skill = Instantiate(so.prefab, RunManager.Instance.GetPlayerRoot()).GetComponent<Skill>();
                skill.InitData(so, piece);
                createdSkills.Add(skill);
            }

            return skill;
        }

        /// <summary>
        /// Maps the piece's position to a cell; if a slot is open there, the piece snaps to it,
        /// gains its skill, takes over the slot's connections and opens slots around itself.
        /// Otherwise it returns to initPos and a release event is published.
        /// </summary>
        public void PlacePieceToTable(DnaPiece piece)
        {
            Vector2Int cellXY = table.GetCellXY(piece.GetPosition());
            DnaSlot slot = table.GetSlot(cellXY.x, cellXY.y);

            if (slot != null)
            {
                piece.SetPosition(slot.GetPosition(), table.GetRectTransform());
                piece.CreateSkill();
                table.PlacePiece(cellXY.x, cellXY.y, piece);
                // Connections gathered by the slot are handed to the piece before the slot is
                // destroyed.
                piece.CopySlotConnections(slot.GetConnectedPieces());
                table.DestroySlot(slot);
                PlaceSlots(piece, cellXY);

                AppController.Instance.GetEventManager().Publish(new OnDnaPiecePlaced(virtualPiece));
                // Placement ends the pending piece, so HasPieceToPlace can become false.
                virtualPiece = null;
                return;
            }

            piece.SetPosition(initPos.localPosition);
            AppController.Instance.GetEventManager().Publish<OnDnaPieceReleased>(new OnDnaPieceReleased());
        }

        /// <summary>
        /// Connects each active slot child of the piece (index 0 to 3) to its neighbouring cell.
        /// Indices 0 and 1 point one row up and 2 and 3 one row down, and rows are staggered by
        /// parity. At (5,4), an even row, the neighbours are (5,5), (6,5), (6,3) and (5,3). At
        /// (5,3), an odd row, they are (4,4), (5,4), (5,2) and (4,2).
        /// </summary>
        private void PlaceSlots(DnaPiece piece, Vector2Int cellPos)
        {
            List<GameObject> slots = piece.GetSlots();

            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].gameObject.activeInHierarchy)
                {
                    int vertical = 0;
                    int horizontal = 0;
                    bool isEvenRow = (cellPos.y % 2 == 0);

                    if (i == 0 || i == 1) vertical = 1;
                    else if (i == 2 || i == 3) vertical = -1;


                    if (!isEvenRow)
                    {
                        if (i == 0 || i == 3) horizontal = -1;
                    }
                    else
                    {
                        if (i == 1 || i == 2) horizontal = 1;
                    }

                    Vector2Int piecePos = cellPos + new Vector2Int(horizontal, vertical);

                    // Neighbours outside the table get no slot and no connection.
                    if (table.IsInside(piecePos))
                    {
                        DnaPiece slotPiece = table.GetPiece(piecePos.x, piecePos.y);

                        // An empty cell reuses its existing slot or gets a new one, and the piece
                        // links to that slot.
                        if (slotPiece == null)
                        {
                            DnaSlot newSlot = table.GetSlot(piecePos.x, piecePos.y);

                            if (newSlot == null)
                            {
                                Vector2 position = table.GetCellCanvasPosition(piecePos.x, piecePos.y);

                                newSlot = Instantiate(slotPrefab).GetComponent<DnaSlot>();
                                newSlot.InitData(table.GetRectTransform(), position);
                                table.PlaceSlot(piecePos.x, piecePos.y, newSlot);
                            }

                            piece.ConnectSlot(i, newSlot);

                            continue;
                        }

                        // Occupied cells link only to pieces that have a skill which is not an
                        // Alteration.
                        if (slotPiece.GetSkill() != null && slotPiece.GetSkill().GetSkillType() != SkillType.Alteration)
                        {
                            piece.ConnectPiece(i, slotPiece);
                        }
                    }
                }
            }

            piece.DisableAllProvSlots();
        }

        /// <summary>
        /// Returns null, after logging an error, if read before any Awake has set it.
        /// </summary>
        public static DnaManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    Debug.LogError($"Attempting to access DNA Manager before it's been created.");
                }

                return _Instance;
            }
        }

        public DnaTable GetDnaTable()
        {
            return table;
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<Skill> GetCreatedSkills()
        {
            return createdSkills;
        }

        /// <summary>
        /// True while a piece is pending placement or choices are still offered.
        /// </summary>
        public bool HasPieceToPlace()
        {
            return (virtualPiece != null || possiblePieces.Count > 0);
        }

        /// <summary>
        /// Any other skill type yields null.
        /// </summary>
        private SkillSO[] GetSkillSOs(SkillType skillType)
        {
            switch (skillType)
            {
                case SkillType.Neutral:
                    return neutralSkillSOs;
                case SkillType.Alteration:
                    return alterationSkillSOs;
                case SkillType.Stat:
                    return statSkillSOs;
            }

            return null;
        }

        /// <summary>
        /// Linear search by id in the array for that type; returns null when the id or the type has
        /// no match.
        /// </summary>
        public SkillSO GetSkillSO(int id, SkillType skillType)
        {
            SkillSO[] skillSOs = GetSkillSOs(skillType);

            if (skillSOs != null)
            {
                for (int i = 0; i < skillSOs.Length; i++)
                {
                    if (id == skillSOs[i].id)
                    {
                        return skillSOs[i];
                    }
                }
            }

            return null;
        }



        /// <summary>
        /// Makes a pending piece for a given skill directly, skipping the choice step, and replaces
        /// whatever virtualPiece held.
        /// </summary>
        public void CreateDnaPiece(int skillId, SkillType skillType)
        {
            virtualPiece = Instantiate(piecePrefab, pieceRoot).GetComponent<DnaPiece>();

            virtualPiece.InitData(GetSkillSO(skillId, skillType));

            virtualPiece.SetPosition(initPos.localPosition);
            virtualPiece.gameObject.SetActive(true);

            pauseUI.Enable(PauseScreen.DNA);

            AppController.Instance.GetEventManager().Publish(new OnDnaPieceCreated());
        }

        /// <summary>
        /// For every reward entry whose roomType matches the active room's type, rolls 0 to 99
        /// against specialSkill plus the unlock bonus and returns true on the first success. With
        /// 10 plus 5, Random.Range(0, 100) &lt; 15 succeeds for 15 of 100 values. With no active
        /// room it returns false.
        /// </summary>
        private bool ConvertToSpecialMutation()
        {
            List<RewardsData> probabilities = generalLibrary.rewardProbabilities;

            for (int i = 0; i < probabilities.Count; i++)
            {
                RoomController activeRoom = WorldManager.Instance.GetActiveRoom();
                int specialChanceRate = probabilities[i].specialSkill + AppController.Instance.GetProgressionManager().GetUnlocks().GetSpecialSkillBonusPerc();

                if (activeRoom != null && (int)activeRoom.GetRoomType() == probabilities[i].roomType && Random.Range(0, 100) < specialChanceRate)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires a pending virtualPiece; highlights only the slot under it, at 1.4 scale.
        /// </summary>
        public void ActivateSlot()
        {
            Vector2Int cellXY = table.GetCellXY(virtualPiece.GetPosition());
            DnaSlot slot = table.GetSlot(cellXY.x, cellXY.y);

            foreach (DnaSlot previousSlot in activatedSlots)
            {
                // Slots destroyed on placement compare equal to null and are skipped.
                if (previousSlot != null) previousSlot.SetScale(1f);
            }

            activatedSlots.Clear();

            if (slot != null)
            {
                slot.SetScale(1.4f);
                activatedSlots.Add(slot);
            }
        }

        /// <summary>
        /// Keeps the picked choice as virtualPiece, destroys every other choice and clears the
        /// selection UI and list.
        /// </summary>
        public void CreateDnaPiece(DnaPiece pieceToCreate)
        {
            foreach (DnaPiece piece in possiblePieces)
            {
                if (piece != pieceToCreate) Destroy(piece.gameObject);
                else virtualPiece = piece;
            }

            virtualPiece.gameObject.SetActive(true);

            pieceSelection.DesinitializeChoices();
            possiblePieces.Clear();

            AppController.Instance.GetEventManager().Publish(new OnDnaPieceCreated());
        }
    }
}
