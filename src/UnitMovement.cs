using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Moves a unit along a grid path on its owner's board using a NavMeshAgent, then plays a reach or
/// fall animation and destroys itself.
/// </summary>
public class UnitMovement : MonoBehaviour
{
    [Header("Position and Component References")]
    public NavMeshAgent agentReference;
    public GeneralManager.PlayerNumber unitOwner;
    PathFinder pathSolver;
    public GameObject sprite;
    Coroutine m_spawnCoroutine;

    [Range(1, 30)]
    public float agentSpeed = 15;
    
    [Range(1, 20)]
    public float RangeOfTargetAvoidance = 5f;
    
    [Range(0, 5)]
    public float distanceBetweenTestPoints = 0.5f;
    
    public float fallDuration = 1f;
    public float winDuration = 1f;

    #region Movement

    void OnEnable()
    {
        //setup what will be used when unit is spawned
        if (agentReference != null)
        {
            agentReference.speed = agentSpeed;
            
            // Appends a random number so units with the same prefab name can be told apart.
            name = name + UnityEngine.Random.Range(0, 1000);
        }


    }

    private void Start()
    {
        //just make sure we subscribed to update the path each time a new grid have been made
        GridSystemManager.Instance.OnBoardReady += StartSpawnAndPathfindingCoroutine;

    }

    private void OnDestroy()
    {
        //Unsubscribe, just to make sure NO ONE IS LEFT BEHIND
        GridSystemManager.Instance.OnBoardReady -= StartSpawnAndPathfindingCoroutine;

    }
    
    private void Update()
    {
        MoveAlongsideGridPath();
    }
    
    /// <summary>
    /// Unit will be given a new destination in the list obstaclePositionsList
    /// </summary>
    void FollowTarget(Vector3 targetPos)
    {
        Vector3 destinantion = targetPos - transform.position;

        //Only get there if it is possible to reach that spot
        if (destinantion.magnitude > agentReference.stoppingDistance)
        {

            agentReference.speed = agentSpeed;
            Vector3 angledDestination = destinantion.normalized;
            // Moves only one frame's step toward the target, so it must be called every frame.
            agentReference.destination = transform.position + angledDestination * agentReference.speed * Time.deltaTime;
            //angles the fellow to its final destination to the ground
            angledDestination.y = 0;
            transform.rotation = Quaternion.LookRotation(angledDestination);
        }


    }
    
    /// <summary>
    /// Builds the path along the assigned column of the owner's board, one step past its last row
    /// </summary>
    void ObtainPathFromGrid(int assignedColumn)
    {
        GridSystemManager.Board board = null;
        GridSystemManager.Instance.GetBoard(unitOwner, ref board);
        //Opens a new pathfinder meant!
        
        List<Vector3> path = new List<Vector3>();

        //First lets create our pathsolver for this unit
        pathSolver = new PathFinder();
        // The graph covers the whole board, so graph and cell indices match.
        pathSolver.DefineRowAndColumn(board.Cells, 0, board.Cells.GetLength(0), 0,  board.Cells.GetLength(1));

        //after that we wanna get from one spot to another, the whole length of the grid
        if (pathSolver.FindPath(new Node.Int2(0, assignedColumn), new Node.Int2(board.Cells.GetLength(0) - 1, assignedColumn)))
        {
            //we now build our path list to one we can use and notify of some rescue operation of errors
            var shortPath = pathSolver.GetShortPath();
            for (int i = 0; i < shortPath.NodeCount; i++)
            {
                var newNode = shortPath.GetNode(i);
                path.Add(board.Cells[newNode.Position.row, newNode.Position.column].transform.position);
            }
        }
        else
        {
            Debug.Log("COULD NOT FIND A PATH USING PATHSOLVER!");
            return;
        }
            
        //Get last two to scale from the seconds from last to the final destination
        var unitScaleForward = board.Cells[1,0].transform.position - board.Cells[0,0].transform.position;
        var endingDestination = path[path.Count -1] + unitScaleForward;
        path.Add(endingDestination);

        pathFromGrid = path;
    }

    public void StartSpawnAndPathfindingCoroutine()
    {
        // A board rebuilt during a pending spawn cancels the old wait, so only one spawn runs.
        if (m_spawnCoroutine != null)
        {
            StopCoroutine(m_spawnCoroutine);
        }

        m_spawnCoroutine = StartCoroutine(SpawnUnitOnRandomColumn());
    }
    
    /// <summary>
    /// makes sure this unit is only launched after a board has been completly made up
    /// </summary>
    IEnumerator SpawnUnitOnRandomColumn()
    {
        //we won't start launch any path until a board is ready and spawn position are ready
        while (!GridSystemManager.Instance.IsNavMeshReady)
        {
            yield return null;
        }
        
        GridSystemManager.Board board = null;
        GridSystemManager.Instance.GetBoard(unitOwner, ref board);
        
        // The unit is first put on the board's first cell; the Warp below moves the agent to the
        // chosen column.
        transform.position=board.Cells[0,0].transform.position;

        var possibleColumns = GridSystemManager.Instance.PlayableColumn();
        // An empty PlayableColumn list makes index 0 out of range.
        var index = Random.Range(0, possibleColumns.Count);
        var column = possibleColumns[index];

        NavMeshHit groundPosition;
        // The search radius has no limit, so any NavMesh point is accepted however far; a failed
        // sample leaves the hit at its default.
        NavMesh.SamplePosition(board.Cells[0,column].transform.position, out groundPosition, float.MaxValue, NavMesh.AllAreas);
        
        //make sure the agent updates its position after all
        agentReference.Warp(groundPosition.position);
        ObtainPathFromGrid(column);

        yield return null;
        m_spawnCoroutine = null;
    }

    void MoveAlongsideGridPath()
    {
        // Set every frame so Inspector changes to agentSpeed apply right away.
        agentReference.speed = agentSpeed;

            //If the list is empty, no need to check this, stop update
            if (pathFromGrid.Count == 0 || agentReference.pathPending) return;
            
            //Give directions to the spot we wanna get to
            if (agentReference.hasPath == false)
                agentReference.destination = pathFromGrid[0];

            //If the agent already reached to where it was supposed to be, than lets have it another spot!
            if ((transform.position - pathFromGrid[0]).magnitude < 1f)
            {
                pathFromGrid.RemoveAt(0);
                //If it's still empty than call it a day - work is done
                if (pathFromGrid.Count == 0)
                {
                    UnitArrivedToFinalDestination();
                    return;
                }

                //Still not empty, i repeat
                agentReference.destination = pathFromGrid[0];
            }
        
    }

    #endregion
    
    #region Finalization

    /// <summary>
    /// Sets the path the unit will follow
    /// </summary>
    public void SetPath(List<Vector3> path)
    {
        pathFromGrid = path;
    }

    List<Vector3> pathFromGrid = new List<Vector3>();

    void UnitArrivedToFinalDestination()
    {
        SoundManager.Instance.Play(SoundManager.SoundName.SafeZone, transform.position);
        SafeAnimation();
    }

    public void FallInHole()
    {
        SoundManager.Instance.Play(SoundManager.SoundName.DeadUnit, transform.position);
        FallAnimation();
    }

    void FallAnimation()
    {
        //Rotates this unit a few times while shrinking down until destruction
        StartCoroutine(FallAnimationCoroutine());
    }

    IEnumerator FallAnimationCoroutine()
    {
        float timer = 0;
        
        float rotationSpeed = 360;
        agentReference.isStopped = true;
        //animation logic is here
        while (timer <= fallDuration)
        {
            sprite.transform.rotation *= Quaternion.Euler(0,0, rotationSpeed * Time.deltaTime);

            // Scale goes from 1 to 0 over fallDuration and is clamped so it never turns negative.
            float normalTimer = 1f - Mathf.Clamp(timer / fallDuration, 0.0f, 1f);
            
            sprite.transform.localScale = new Vector3(normalTimer, normalTimer, normalTimer);

            timer += Time.deltaTime;
            
            yield return null;
        }
        
        // The GameObject is destroyed only after the animation ends; a fallDuration of zero or
        // below still runs one frame first.
        Destroy(gameObject);
        
    }
    void SafeAnimation()
    {
        //move forward while rotating until we are looking towards the board
        StartCoroutine(SafeAnimationCoroutine());
    }
    
    IEnumerator SafeAnimationCoroutine()
    {
        // The agent is disabled so the direct transform moves below are not pulled back onto the
        // NavMesh.
        agentReference.enabled = false;
        float timer = 0;
        // Degrees turned per second; each frame turns by this times its own deltaTime.
        float speedDelta = 45;

        while (timer < 5f)
        {
            // Reads the speed of the disabled agent; it moves along world forward for five
            // seconds.
            transform.position += Vector3.forward * agentReference.speed * Time.deltaTime;
            
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.identity, speedDelta * Time.deltaTime);

            timer += Time.deltaTime;
            yield return null;
        }
        
        Destroy(gameObject);
    }
    
    #endregion
}
