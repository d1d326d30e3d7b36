/*
 * Builds and runs two side-by-side tile boards, one per player, and tracks which broken cells each
 * player can repair with which touch button. PrepareBoards resets state and starts a coroutine.
 * The coroutine instantiates and textures the cells, frames the camera and staggers their spawn.
 * After a wait it marks the side columns unplayable, punches random holes, places obstacles and
 * adds a safe place, then raises OnBoardReady. Repairs go through TryToRepairTheCell and
 * RepairCell, which fixes a cell on one board and dismantles the same coordinates on the other.
 * Cell callbacks then feed DismantledCells and rebind touches through FindNewCell, while hole and
 * obstacle patches are spawned and later removed by nearest position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GridSystemManager : MonoBehaviour
{
    #region GridSingleton

    public static GridSystemManager Instance;
    /// <summary>
    /// Keeps the first instance in Instance and destroys the game object of any later duplicate, so
    /// other scripts reach the grid through the static field.
    /// </summary>
    private void Awake() {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    #endregion

    #region Grid
    /// <summary>
    /// Per-player state: the cell grid indexed [row, column], the dismantled cells waiting for
    /// repair, and for each touch the cell currently bound to it.
    /// </summary>
    public class Board
    {
        public GeneralManager.PlayerNumber PlayerNumber;

        /// <summary>
        /// Every cell that finished dismantling, added by AddRepairable; here markedAsFull means
        /// the entry is already bound to a touch.
        /// </summary>
        public List<GridInfo> DismantledCells = new List<GridInfo>();
        /// <summary>
        /// One GridInfo per touch value, filled by PrepareBoards; here markedAsFull means the slot
        /// holds a cell, and blockInput is set while that cell is being repaired.
        /// </summary>
        public Dictionary<TouchDisplay.Touch, GridInfo> BoundCell = new Dictionary<TouchDisplay.Touch, GridInfo>();
        public Coroutine prepareBoardCoroutine;
        public SafePlace SafePlace;
        public GridSystemCell[,] Cells;

        public Board(GeneralManager.PlayerNumber playerNumber)
        {
            PlayerNumber = playerNumber;
        }
    }

    /// <summary>
    /// Pairs a cell with two flags whose meaning depends on which collection holds the entry; the
    /// parameterless form starts unbound and unmarked.
    /// </summary>
    public class GridInfo
    {
        public GridSystemCell cell;
        public bool markedAsFull;
        //Bloccavamo fin quando non è effettivamente montato
        public bool blockInput;


        public GridInfo()
        {
            cell = null;
            markedAsFull = false;
        }


        public GridInfo(GridSystemCell cell, bool marked)
        {
            this.cell = cell;
            this.markedAsFull = marked;
        }
    }

    #region GridSettings

    [SerializeField] private Camera m_camera;
    [SerializeField] private GameObject m_cellPrefab;

    [SerializeField] private GameObject m_safeZone;

    /// <summary>
    /// Replaced by ResetBoards on every PrepareBoards; GetPlayerType tells the boards apart by
    /// reference to these two fields.
    /// </summary>
    private Board m_board1 = new Board(GeneralManager.PlayerNumber.Player1);
    private Board m_board2 = new Board(GeneralManager.PlayerNumber.Player2);

    [SerializeField] private int m_rows = 12;
    [SerializeField] private int m_columns = 6;
    /// <summary>
    /// Columns left between the two unplayable bands, set only when PrepareBoardCoroutine runs;
    /// isUnplayable reads it, so it is 0 until boards are prepared.
    /// </summary>
    private int validColumberNumber;
    [SerializeField] private float m_spawnDelayPerCell = 0.1f;
    [SerializeField] private float m_distanceBetweeenBoards = 2f;

    [SerializeField] private int numberOfDismantled = 6;
    [SerializeField] private int numberOfObstacle = 6;

    [SerializeField] public int numberOfUnplayableColumn = 2;


    [SerializeField] private float m_timeToChangeState = .5f;

    /// <summary>
    /// The coroutine waits this long after staggering the spawns before marking columns and adding
    /// holes, and waits the next delay before raising OnBoardReady.
    /// </summary>
    private const float WAIT_TO_DISMANTLE_RANDOMS = 3.0f;
    private const float WAIT_TO_START_GAME = 2.0f;

    private const float CAMERA_COLS_MARGIN = 2.0f;


    public delegate void BoardReadyDelegate();
    public BoardReadyDelegate OnBoardReady;

    public bool IsNavMeshReady;

    #endregion

    #region Grid Initialization

    /// <summary>
    /// Destroying every child covers all cells and safe places, since both are instantiated under
    /// this transform; patches have no parent, so RemoveAllPatches clears them first.
    /// </summary>
    private void ResetBoards() {
        RemoveAllPatches();
        m_board1 = new Board(GeneralManager.PlayerNumber.Player1);
        m_board2 = new Board(GeneralManager.PlayerNumber.Player2);

        foreach (Transform t in this.transform) {
            Destroy(t.gameObject);
        }
    }

    public void PrepareBoards() {
        ResetBoards();
        // StartCoroutine runs the body up to its first yield at once, so the cells exist before
        // the BoundCell entries below are added. Those entries then exist before the holes step,
        // whose dismantle callbacks look them up.
        StartCoroutine(PrepareBoardCoroutine());
        

        foreach (TouchDisplay.Touch v in Enum.GetValues(typeof(TouchDisplay.Touch))) {
            m_board1.BoundCell.Add(v, new GridInfo());
        }

        foreach (TouchDisplay.Touch v in Enum.GetValues(typeof(TouchDisplay.Touch))) {
            m_board2.BoundCell.Add(v, new GridInfo());
        }
    }


    /// <summary>
    /// The second board starts at x equal to m_columns, so with 6 columns board1 spans x 0 to 5 and
    /// board2 spans x 6 to 11.
    /// </summary>
    private IEnumerator PrepareBoardCoroutine() {
        float timeAccumulated = 0f;
        float timeAccumulated2 = 0f;
        float displacement1 = 0f;
        float displacement2 = this.m_columns;

        // Example: 6 columns with 2 unplayable on each side leave 2 valid columns.
        validColumberNumber = m_columns - numberOfUnplayableColumn * 2;

        CreateCell(ref m_board1, displacement1, validColumberNumber);
        CreateCell(ref m_board2, displacement2, validColumberNumber);
        ApplyAtlasToGrid();

        PositionCamera();

        SpawnCell(ref m_board1, ref timeAccumulated);
        SpawnCell(ref m_board2, ref timeAccumulated2);
        Debug.Log("Spawn cell step");


        yield return new WaitForSeconds(WAIT_TO_DISMANTLE_RANDOMS);

        UpdateUnPlayableArea(ref m_board1);
        UpdateUnPlayableArea(ref m_board2);
        Debug.Log("unplayable area step");

        #region Random Section

        // Candidates start at row 1, so row 0 never gets a hole or obstacle. The same list is
        // passed to every hole and obstacle call, so coordinates removed while placing board1's
        // obstacles stay removed for board2.
        List<Node.Int2> cellsInt2List = new List<Node.Int2>();

        for (int i = 1; i <= m_rows - 1; i++) {
            for (int j = 0; j < m_columns; j++) {
                cellsInt2List.Add(new Node.Int2(i, j));
            }
        }


        //random holes
        Debug.Log("hole step");
        GenerateHole(ref cellsInt2List, ref m_board1);

        GenerateHole(ref cellsInt2List, ref m_board2);
        
        //random obstacle
        Debug.Log("obstacle step");
        // Holes must come first, because each board's obstacle step excludes coordinates the other
        // board has dismantled or is dismantling.
        GenerateObstacle(ref cellsInt2List, ref m_board1, m_board2);
        GenerateObstacle(ref cellsInt2List, ref m_board2, m_board1);

        #endregion

        Debug.Log("safeplace step");
        SpawnSafePlace(ref m_board1, displacement1);
        SpawnSafePlace(ref m_board2, displacement2);

        yield return new WaitForSeconds(WAIT_TO_START_GAME);

        Debug.Log("finish step");
        OnBoardReady?.Invoke();
    }

    /// <summary>
    /// Centres the camera on x 5.5 for 6 columns, the middle of both boards, and picks an
    /// orthographic size that fits both height and width. Example: 12 rows, 6 columns, gap 2, size
    /// 5 and aspect 16:9 give a width ratio of 8.89/7, about 1.27. That is not below 5/6, so the
    /// size becomes 6.
    /// </summary>
    private void PositionCamera() {
        float xMiddlePoint = m_columns - 0.5f;
        float zMiddlePoint = m_rows / 2;
        m_camera.transform.position = new Vector3(xMiddlePoint, m_camera.transform.position.y, zMiddlePoint);

        //level size
        float cameraOrthographicSize = m_camera.orthographicSize;
        float cameraSizeInGameMeters = cameraOrthographicSize * m_camera.aspect; //orizzontal size of camera

        float boardHeightMeter = m_rows / 2;
        float boardWidthMeter = (m_columns * 2 + m_distanceBetweeenBoards) / 2;
        float gameScreenViewportRatio = cameraOrthographicSize / boardHeightMeter;

        // Taken when the width would not fit: the size is half the total width divided by the
        // aspect, plus the margin.
        if (cameraSizeInGameMeters / boardWidthMeter < gameScreenViewportRatio) {
            m_camera.orthographicSize = boardWidthMeter / m_camera.aspect + CAMERA_COLS_MARGIN;
        } else {
            m_camera.orthographicSize = boardHeightMeter;
        }
    }

    private void UpdateUnPlayableArea(ref Board board) {
        for (int i = 0; i < board.Cells.GetLength(0); i++) {
            for (int j = 0; j < board.Cells.GetLength(1); j++) {
                GridSystemCell cell = board.Cells[i, j];
                if (isUnplayable(j)) {
                    cell.MarkedAsUnplayable();
                }
            }
        }
    }

    /// <summary>
    /// With 6 columns, 2 unplayable per side and 2 valid, columns 0 and 1 pass the left test and 4
    /// and 5 pass the right test (4 &gt;= 2 + 2), leaving 2 and 3 playable. The result only holds
    /// after validColumberNumber is set.
    /// </summary>
    public bool isUnplayable(int column) {
        bool left = column >= 0 && column < numberOfUnplayableColumn;
        bool right = column >= validColumberNumber + numberOfUnplayableColumn;
        return left || right;
    }

    public List<int> PlayableColumn() {
        List<int> retVal = new List<int>();

        for (int j = 0; j < m_columns; j++) {
            if (!isUnplayable(j)) {
                retVal.Add(j);
            }
        }

        return retVal;
    }


    /// <summary>
    /// Instantiates every cell under this transform at x = column + displacement, z = row, and
    /// stores its GridSystemCell at [row, column].
    /// </summary>
    private void CreateCell(ref Board board, float displacement, int columnNumber) {
        board.Cells = new GridSystemCell[m_rows, m_columns];

        for (int i = 0; i < m_rows; i++) {
            for (int j = 0; j < m_columns; j++) {
                GameObject cell = Instantiate(m_cellPrefab, new Vector3(j + displacement, 0.0f, i),
                    Quaternion.identity, transform);

                board.Cells[i, j] = cell.GetComponent<GridSystemCell>();
            }
        }
    }

    /// <summary>
    /// Each cell starts one step later than the previous one, row by row; with 0.1 s steps and 72
    /// cells the last one starts at 7.1 s. Each board has its own accumulator, so both boards spawn
    /// in parallel.
    /// </summary>
    private void SpawnCell(ref Board board, ref float timeAccumulated) {
        for (int i = 0; i < m_rows; i++) {
            for (int j = 0; j < m_columns; j++) {
                board.Cells[i, j].SpawnDelayed(timeAccumulated);
                timeAccumulated += m_spawnDelayPerCell;
            }
        }
    }

    /// <summary>
    /// Places numberOfObstacle obstacles on Healthy cells drawn from the shared candidate list. It
    /// then runs the path finder on every column and clears the obstacles from any column with no
    /// route from row 0 to the last row.
    /// </summary>
    private void GenerateObstacle(ref List<Node.Int2> cellsInt2s, ref Board board, Board otherBoard) {
        //Rimmuovo la prima  riga
        for (int i = 0; i < m_columns; i++) {
            // Removing a freshly built Int2 only matches if Node.Int2 compares by row and column;
            // this loop drops the top row, index m_rows - 1.
            cellsInt2s.Remove(new Node.Int2(m_rows - 1, i));
        }

        //rimuovo le celle già dismantled dell'altra board
        for (int i = 0; i < otherBoard.Cells.GetLength(0); i++) {
            for (int j = 0; j < otherBoard.Cells.GetLength(1); j++) {
                // Both states are checked because a cell just given Dismantle may still be
                // Dismantling when this runs.
                if (otherBoard.Cells[i, j].GetState() == GridSystemCell.CellState.Dismantled ||
                    otherBoard.Cells[i, j].GetState() == GridSystemCell.CellState.Dismantling) {
                    cellsInt2s.Remove(new Node.Int2(i, j));
                }
            }
        }

        for (int i = 0; i < numberOfObstacle; i++) {
            bool isValid = false;
            while (!isValid) {
                int index = UnityEngine.Random.Range(0, cellsInt2s.Count);
                Node.Int2 randomIndex = cellsInt2s[index];

                if (board.Cells[randomIndex.row, randomIndex.column].GetState() ==
                    GridSystemCell.CellState.Healthy)   {
                    board.Cells[randomIndex.row, randomIndex.column].SetAsObstacle();
                    isValid = true;
                }

                // Each drawn coordinate leaves the list whether or not it was used, so no
                // coordinate is tried twice.
                cellsInt2s.Remove(randomIndex);
            }
        }

        //controllo se posso arrivare a destinazione settaggio pathfinder
        PathFinder pathFinder = new PathFinder();

        for (int j = 0; j < board.Cells.GetLength(1); j++) {
            pathFinder.DefineRowAndColumn(board.Cells, 0, board.Cells.GetLength(0), 0,
                board.Cells.GetLength(1));
            // Checks column j from top to bottom; when that fails, every cell in the column gets
            // RemoveObstacle, not only the blocking one.
            if (!pathFinder.FindPath(new Node.Int2(0, j),
                new Node.Int2(board.Cells.GetLength(0) - 1, j))) {
                //aggiorna tutta la coluna
                for (int i = 0; i < board.Cells.GetLength(0); i++) {
                    board.Cells[i, j].RemoveObstacle();
                }
            }
        }
    }

    /// <summary>
    /// Dismantles numberOfDismantled random Healthy cells of board; the candidate list is read here
    /// but not shortened.
    /// </summary>
    private void GenerateHole(ref List<Node.Int2> cellsInt2s, ref Board board) {
        for (int i = 0; i < numberOfDismantled; i++) {
            bool isValid = false;
            while (!isValid) {
                int index = UnityEngine.Random.Range(0, cellsInt2s.Count);
                Node.Int2 randomIndex = cellsInt2s[index];

                if (board.Cells[randomIndex.row, randomIndex.column].GetState() ==
                    GridSystemCell.CellState.Healthy) {
                    // Going through DismantleCell also subscribes the callback that later adds the
                    // cell to DismantledCells.
                    DismantleCell(GetPlayerType(board), randomIndex.row, randomIndex.column);
                    isValid = true;
                }
            }
        }
    }

    private void SpawnSafePlace(ref Board board, float displacement) {
        // Placed at z = m_rows, one unit past the last row, at the board's left x, turned 180
        // degrees about Y, and then given its board through Initialize.
        board.SafePlace =
            Instantiate(m_safeZone, new Vector3(displacement, 0.0f, m_rows),
                    Quaternion.identity * Quaternion.Euler(0.0f, 180.0f, 0.0f), transform).
                GetComponent<SafePlace>();
        board.SafePlace.Initialize(board);
    }

    #endregion

    #region Grid Access

    /// <summary>
    /// Returns through ref; any value other than Player1 selects board2.
    /// </summary>
    public void GetBoard(GeneralManager.PlayerNumber boardNumber, ref Board board) {
        board = boardNumber == GeneralManager.PlayerNumber.Player1 ? m_board1 : m_board2;
    }

    private void GetOtherBoard(GeneralManager.PlayerNumber boardNumber, ref Board board) {
        board = boardNumber == GeneralManager.PlayerNumber.Player1 ? m_board2 : m_board1;
    }

    #endregion

    #region Grid Modification

    /// <summary>
    /// Only Healthy cells are dismantled. The subscribed handler runs when the cell raises
    /// OnDismantleAction and adds it to the repairable list of boardNumber; each successful call
    /// adds one more handler.
    /// </summary>
    private void DismantleCell(GeneralManager.PlayerNumber boardNumber, int row, int column) {
        GridSystemManager.Board board = null;
        GetBoard(boardNumber, ref board);
        if (board.Cells[row, column].GetState() == GridSystemCell.CellState.Healthy) {
            board.Cells[row, column].Dismantle(m_timeToChangeState);
            //aggiunta alla lista sul post dismantle con tutte le info
            board.Cells[row, column].OnDismantleAction += () => {
                AddRepairable(boardNumber, row, column);
            };
        }
    }

    private GeneralManager.PlayerNumber GetPlayerType(Board board) {
        return board == m_board1 ? GeneralManager.PlayerNumber.Player1 : GeneralManager.PlayerNumber.Player2;
    }

    /// <summary>
    /// Starts the repair, blocks the touch bound to this cell until OnRepairAction frees it, then
    /// dismantles the same row and column on the other board. Example: Player1 repairing [3, 2]
    /// dismantles board2's [3, 2] if it is Healthy.
    /// </summary>
    public void RepairCell(GeneralManager.PlayerNumber boardNumber, int row, int column) {
        Board board = null;
        GetBoard(boardNumber, ref board);
        board.Cells[row, column].Repair(m_timeToChangeState);
        
        foreach (TouchDisplay.Touch pieceType in Enum.GetValues(typeof(TouchDisplay.Touch))) {
            if (board.BoundCell[pieceType].cell == board.Cells[row, column]) {
                // While this is set, TryToRepairTheCell returns false for this touch until the
                // repair finishes.
                board.BoundCell[pieceType].blockInput = true;
                board.Cells[row, column].OnRepairAction += ()=> {
                    RemoveRepairable(boardNumber, pieceType);
                };
                break;
            }
        }

        GetOtherBoard(boardNumber, ref board);
        DismantleCell(GetPlayerType(board), row, column);
    }
    
    /// <summary>
    /// Looks up the cell bound to touchAffect and refuses if that binding is blocked. Otherwise it
    /// searches the grid for the cell to get the row and column for RepairCell, and returns true
    /// only when the cell is found.
    /// </summary>
    public bool TryToRepairTheCell(GeneralManager.PlayerNumber player, TouchDisplay.Touch touchAffect) {
        Board board = null;
        GetBoard(player, ref board); 
        GridSystemCell cell = null;
        foreach (KeyValuePair<TouchDisplay.Touch, GridInfo> gridInfo in board.BoundCell) {
            if (gridInfo.Key == touchAffect) {
                cell = gridInfo.Value.cell;
                if (!gridInfo.Value.blockInput)
                    break;
                
                return false;
            }
        }

        for (int i = 0; i < board.Cells.GetLength(0); i++) {
            for (int j = 0; j < board.Cells.GetLength(1); j++) {
                if (board.Cells[i, j] == cell) {
                    RepairCell(player, i,j);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs after a repair completes: it drops the cell from DismantledCells, clears the touch slot
    /// and lets FindNewCell bind the next waiting cell to it.
    /// </summary>
    private void RemoveRepairable(GeneralManager.PlayerNumber player, TouchDisplay.Touch touchAffect) {
        Board board = null;
        GetBoard(player, ref board);

        var touchedCell = board.BoundCell[touchAffect].cell;
        board.DismantledCells.RemoveAll(x => x.cell == touchedCell);
        board.BoundCell[touchAffect].cell = null;
        board.BoundCell[touchAffect].markedAsFull = false;
        board.BoundCell[touchAffect].blockInput = false;
        
        FindNewCell(player);
    }

    /// <summary>
    /// Binds unbound dismantled cells to empty touch slots in enum order. Example: with A occupied
    /// and two free cells, B gets the first and X the second, then the loop stops because count
    /// reaches 2.
    /// </summary>
    private void FindNewCell(GeneralManager.PlayerNumber player) {
        //Controllo se  posso cercare un nuova cella
        Board board = null;
        GetBoard(player, ref board);

        //Collego nuove mie celle
        var freeCell = board.DismantledCells.FindAll(x => !x.markedAsFull);

        if (freeCell.Count == 0)
            return;
        
        int count = 0;
        foreach (TouchDisplay.Touch pieceType in Enum.GetValues(typeof(TouchDisplay.Touch))) {
            if (!board.BoundCell[pieceType]
                .markedAsFull && board.BoundCell[pieceType].cell == null)
            {
                // SetIcon shows which button repairs this cell; both the slot and the list entry
                // are marked so neither is picked again.
                board.BoundCell[pieceType].cell = freeCell[count].cell;
                board.BoundCell[pieceType].cell.SetIcon(pieceType, true);
                board.BoundCell[pieceType].blockInput = false;
                board.BoundCell[pieceType].markedAsFull = true;
                // Find compares GridInfo by reference, so this marks the same object that
                // DismantledCells holds.
                board.DismantledCells.Find(x => x == freeCell[count]).markedAsFull = true;

                if (++count >= freeCell.Count)
                    break; // semplicemente esco finite le celle 
            }
        }
    }

    private GeneralManager.PlayerNumber OtherPlayer(GeneralManager.PlayerNumber player) {
        return player == GeneralManager.PlayerNumber.Player1 ? GeneralManager.PlayerNumber.Player2 : GeneralManager.PlayerNumber.Player1;
    }

    //NB: marked as full e` usanta solo per sapere se una cella disponibile è anche con pezzo montato
    private void AddRepairable(GeneralManager.PlayerNumber typeNumber, int row, int column) {
        // Called from the dismantle callback: it clears the cell's icon, queues the cell as
        // unbound and tries to bind it to a free touch at once.
        Board board = null;
        GetBoard(typeNumber, ref board);
        GridSystemCell cell = board.Cells[row, column];

        cell.SetIconAsNull();

        board.DismantledCells.Add(new GridInfo(cell, false));

        FindNewCell(typeNumber);
    }

    #endregion

    #endregion

    #region Patch Spawn

    [Header("Atls References")] public Sprite[] gridAtlas;

    public GameObject PatchEffectGameObject;
    public Sprite[] holeSpriteAtlas;
    public Sprite[] ObstacleSpriteAtlas;
    public Sprite[] treeSpriteAtlas;

    public Material transparentMaterial;
    public Material opaqueMaterial;

    /// <summary>
    /// Every live patch; RemovePatch searches it for the nearest one and RemoveAllPatches destroys
    /// them all.
    /// </summary>
    List<GameObject> allPatchesReference = new List<GameObject>();
    

    /// <summary>
    /// Reads the atlas as rows of 20 sprites: entries in columns 0 to 9 go to board1, mirrored from
    /// its right edge, and the rest go to board2 the same way. Example with 6 columns: i = 23 gives
    /// row 1, column 3, so board1 cell [1, 2].
    /// </summary>
    private void ApplyAtlasToGrid() {
        for (int i = 0; i < gridAtlas.Length; i++) {
            int column = i % 20;
            int row = i / 20;

            //20 colonne
            Texture newSkin = GetTextureFromSprite(gridAtlas[i]);


            if (column <= 9) {
                // Reading material gives each renderer its own material instance, so the texture
                // lands on this cell only.
                m_board1.Cells[row, m_columns - 1 - column].m_cubeMeshRenderer.material.SetTexture("_MainTex", newSkin);
            } else {
                
                m_board2.Cells[row, m_board2.Cells.GetLength(1) - 1 - (column - m_board2.Cells.GetLength(1))].m_cubeMeshRenderer.material
                    .SetTexture("_MainTex", newSkin);
            }
        }
    }

    //spawna un patch a seconda della cella passata
    public void SpawnPatch(GridSystemCell.CellState cellType, GridSystemCell cell) {
        // Only the Dismantled and Obstacle states pick a random sprite from their atlas; any other
        // state returns without spawning.
        Sprite toApply = null;

        if (cellType == GridSystemCell.CellState.Dismantled) {
            toApply = holeSpriteAtlas[UnityEngine.Random.Range(0, holeSpriteAtlas.Length)];
        } else if (cellType == GridSystemCell.CellState.Obstacle) {
            toApply = ObstacleSpriteAtlas[UnityEngine.Random.Range(0, ObstacleSpriteAtlas.Length)];
        }

        if (toApply == null) return;

        Vector3 pos = cell.transform.position;
        // Lifted 0.501 above the cell's centre; RemovePatch adds the same offset when matching
        // positions.
        pos.y += 0.501f;

        //istanzia l'effetto
        GameObject newPatchEffect =
            Instantiate(PatchEffectGameObject, pos, PatchEffectGameObject.transform.rotation, null);

        newPatchEffect.name += cellType == GridSystemCell.CellState.Obstacle ? "_OBS_" : "_HOLE_" + UnityEngine.Random.Range(0, 1000);

        //applica la texture
        Texture newSkin = GetTextureFromSprite(toApply);


        // Obstacles use the transparent material and holes the opaque one; reading material
        // afterwards yields this renderer's own instance for the texture.
        newPatchEffect.GetComponent<MeshRenderer>().material = cellType == GridSystemCell.CellState.Obstacle
            ? transparentMaterial
            : opaqueMaterial;

        newPatchEffect.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", newSkin);


        //aggiunge alla lista
        allPatchesReference.Add(newPatchEffect);
    }

    /// <summary>
    /// Picks the patch closest to the cell by squared distance, takes it off the list and hands it
    /// to PatchAnimations.Despawn instead of destroying it here; with no patches it does nothing.
    /// </summary>
    public void RemovePatch(Vector3 cellPosition) {
        if (allPatchesReference.Count == 0) {
            return;
        }

        int indexShortestPatch = 0;
        
        float shortestSqrPath = float.MaxValue;
        cellPosition.y += .501f;
        
        for (int i = 0; i < allPatchesReference.Count; i++) {
            if ((allPatchesReference[i].transform.position - cellPosition).sqrMagnitude < shortestSqrPath) {
                shortestSqrPath = (allPatchesReference[i].transform.position - cellPosition).sqrMagnitude;
                indexShortestPatch = i;
                

            }
            
        }

        //questa è la patch che dobbiamo rimuvere
        GameObject sPatch = allPatchesReference[indexShortestPatch];
        allPatchesReference.RemoveAt(indexShortestPatch);
        
        //Dobbiamo anche far partire la sua particellare che scompare

        sPatch.GetComponent<PatchAnimations>().Despawn();
        
        
    }

    public void RemoveAllPatches() {
        // Destroys from the end, then empties the list so RemovePatch never finds destroyed
        // entries.
        for (int i = allPatchesReference.Count - 1; i >= 0; i--) {
            Destroy(allPatchesReference[i]);
        }

        allPatchesReference.Clear();
    }


    /// <summary>
    /// Copies the sprite's rectangle out of its texture into a new texture of that size. GetPixels
    /// needs the source texture to be readable, and every call allocates a new Texture2D.
    /// </summary>
    public Texture GetTextureFromSprite(Sprite sprite) {
        Texture2D newText = new Texture2D((int) sprite.rect.width, (int) sprite.rect.height);

        Color[] newColors = sprite.texture.GetPixels((int) sprite.rect.x, (int) sprite.rect.y, (int) sprite.rect.width,
            (int) sprite.rect.height);
        newText.SetPixels(newColors);
        newText.Apply();
        return newText;
    }

    #endregion
}
