using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Builds one runtime NavMesh covering both players' boards and safe zones once the grid manager
/// raises OnBoardReady, then sets IsNavMeshReady so units may spawn.
/// </summary>
public class NavMeshRuntimeBuilder : MonoBehaviour
{
    private GridSystemManager gridSystemManager;
    private GridSystemManager.Board player1Board;
    private GridSystemManager.Board player2Board;
    private NavMeshData meshesData;

    private void Start()
    {
        gridSystemManager = GridSystemManager.Instance;
        //Subscribe to function CreateNavMeshFromCells!
        gridSystemManager.OnBoardReady += CreateNavMeshFromCells;
    }

    public void CreateNavMeshFromCells()
    {
        gridSystemManager.GetBoard(GeneralManager.PlayerNumber.Player1, ref player1Board);
        gridSystemManager.GetBoard(GeneralManager.PlayerNumber.Player2, ref player2Board);

        NavMeshBuildSettings buildSett = NavMesh.GetSettingsByID(0);
        var walkableAreas = NavMesh.GetAreaFromName("Walkable");
        // Capacity is the total cell count of both boards, so the list never grows while the cells
        // are added.
        List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>(player1Board.Cells.GetLength(0) * player1Board.Cells.GetLength(1) + player2Board.Cells.GetLength(0) * player2Board.Cells.GetLength(1));

        //Add all cells from Player1 and each of it's mesh
        NavMeshBuildSource src;
        var avaregePosition = Vector3.zero;
        // The loop walks Player1's dimensions and indexes Player2's cells with the same row and
        // column, so both boards must have the same size or this throws.
        for (int rows = 0; rows < player1Board.Cells.GetLength(0); rows++)
        {
            for (int columns = 0; columns < player1Board.Cells.GetLength(1); columns++)
            {
                src = new NavMeshBuildSource
                {
                    sourceObject = player1Board.Cells[rows, columns].m_cell.GetComponent<MeshFilter>().mesh,
                    shape = NavMeshBuildSourceShape.Mesh,
                    transform = player1Board.Cells[rows, columns].transform.localToWorldMatrix,
                    area = walkableAreas
                };
                // Sums every cell position of both boards; it is divided by the total cell count
                // below to get the centre of the build box.
                avaregePosition += player1Board.Cells[rows, columns].transform.position;
                sources.Add(src);

                //Now it's time to add Player2
                src.sourceObject = player2Board.Cells[rows, columns].m_cell.GetComponent<MeshFilter>().mesh;
                src.transform = player2Board.Cells[rows, columns].transform.localToWorldMatrix;
                avaregePosition += player2Board.Cells[rows, columns].transform.position;
                sources.Add(src);
            }
        }

        //Now have fun with the Safe Zone
        NavMeshBuildSource safeZoneMesh = new NavMeshBuildSource
        {
            sourceObject = player1Board.SafePlace.m_walkableMeshFilter.mesh,
            shape = NavMeshBuildSourceShape.Mesh,
            transform = player1Board.SafePlace.transform.localToWorldMatrix,
            area = walkableAreas
        };
        sources.Add(safeZoneMesh);

        //Now for Player2's Safe Zone
        safeZoneMesh.sourceObject = player2Board.SafePlace.m_walkableMeshFilter.mesh;
        safeZoneMesh.transform = player2Board.SafePlace.transform.localToWorldMatrix;
        sources.Add(safeZoneMesh);

        //now we comput a middlePoint between all the cells        
        avaregePosition /= (player1Board.Cells.GetLength(0) * player1Board.Cells.GetLength(1) +
                            player2Board.Cells.GetLength(0) * player2Board.Cells.GetLength(1));

        //this bounds are made on the statement that we will have just 2 boards at any given time, ever!
        // They are local to the build position, so they are centred on it.
        Bounds navMeshBox = new Bounds(Vector3.zero, new Vector3(100f, 100f, 100f));

        //Now we build the mesh
        meshesData = NavMeshBuilder.BuildNavMeshData(buildSett, sources, navMeshBox, avaregePosition,
            gridSystemManager.transform.rotation);
        //We use the data made to add to the current NavMesh itenerary 
        NavMesh.AddNavMeshData(meshesData);

        //let the game know you are ready
        GridSystemManager.Instance.IsNavMeshReady = true;
    }


    /// <summary>
    /// Removes every NavMesh data set, not only the one built here, and clears the ready flag so
    /// spawning units wait for the next build.
    /// </summary>
    public void RemoveCurrentNavMeshData()
    {
        Debug.Log("NAVMESH HAS BEEN DESTROYED!!!!");
        // Nothing is removed when no mesh has been built yet, so the ready flag is left unchanged.
        if (meshesData == null)
            return;
        NavMesh.RemoveAllNavMeshData();
        meshesData = null;
        //notify a new NavMesh will be built
        GridSystemManager.Instance.IsNavMeshReady = false;
    }
}
