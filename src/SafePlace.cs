using UnityEngine;

/// <summary>
/// Trigger volume at the end of a board that gives a unit's points to the board's owner.
/// </summary>
public class SafePlace : MonoBehaviour {
    BoxCollider m_collider;
    private GridSystemManager.Board linkedBoard;

    public MeshFilter m_walkableMeshFilter;
    public MeshRenderer m_meshRenderer;

    public void Initialize(GridSystemManager.Board board)
    {
        //Define position relative to the board centralized on the X axis
        var width = board.Cells.GetLength(1);
        // Example: width 6 gives 2.5, moving the zone from over column 0 to the centre between
        // columns 0 and 5, assuming one unit per cell.
        var signalDelta = (width / 2.0f)-0.5f;
        //Setup scale to fit the width of the board
        transform.localScale =  new Vector3(width, transform.localScale.y, transform.localScale.z);
        
        //Position is set to change the local X position only by setting it up to the middle
        transform.position = new Vector3(transform.position.x + signalDelta, transform.position.y, transform.position.z);
        
        //store for reference
        linkedBoard = board;
    }

    private void OnEnable()
    {
        m_collider = GetComponent<BoxCollider>();
        m_meshRenderer = GetComponent<MeshRenderer>();
    }

    private void OnTriggerEnter(Collider other) 
        {
            //if other is player 
            if (other.tag == "Unit")
            {
                //Give it points
                var data = other.GetComponent<UnitData>();
                // Points go to the owner of the linked board, so Initialize must run before any
                // unit enters.
                GeneralManager.Instance.GainPoints(linkedBoard.PlayerNumber, data.points);
            }
        }
}
