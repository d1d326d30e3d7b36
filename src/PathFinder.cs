using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Node
{
    /// <summary>
    /// row and column for int2 position in a matrix
    /// </summary>
    public struct Int2
    {
        public int row;
        public int column;

        public Int2(int row, int column)
        {
            this.row = row;
            this.column = column;
        }
    }

    /// <summary>
    /// Represents the weight(cost) of the node
    /// </summary>
    int m_Weight;
    /// <summary>
    /// Weight of Node
    /// </summary>
    public int Weight { get { return m_Weight; } }
    /// <summary>
    /// The closest nodes
    /// </summary>
    HashSet<Node> m_CloseNode;
    /// <summary>
    /// The nodes close to this one
    /// </summary>
    public HashSet<Node> CloseNode { get { return m_CloseNode; } }
    /// <summary>
    /// Actual Node position
    /// </summary>
    Int2 m_Position;
    /// <summary>
    /// Actual position of node
    /// </summary>
    public Int2 Position { get { return m_Position; } }
    /// <summary>
    /// A weight of zero means the cell cannot be walked; only obstacle and unplayable cells get it.
    /// </summary>
    public bool Blocked { get { return (m_Weight == 0); } }
    public string name;
    public Node()
    {
        this.m_CloseNode = new HashSet<Node>();
        this.m_Weight = 1;
        this.m_Position = new Int2(0, 0);
    }

    public Node(Int2 _position, int _weight)
    {
        m_Weight = _weight;
        m_CloseNode = new HashSet<Node>();
        m_Position = _position;
        name = _position.ToString();
    }
    /// <summary>
    /// Add the node to the list of closes nodes
    /// </summary>
    /// <param name="_nodeClose">node to add</param>
    public bool AddNode(Node _nodeClose)
    {
        return m_CloseNode.Add(_nodeClose);
    }
}
/// <summary>
/// An ordered set of nodes from the start to the current end, with its summed weight and a
/// Manhattan distance estimate to the goal.
/// </summary>
public class Path
{
    HashSet<Node> m_PathList;

    int m_PathWeight;
    public int Weight { get { return m_PathWeight; } }
    float m_PathLenght;
    public float EuristiqueValue { get { return m_PathLenght; } }
    /// <summary>
    /// LastOrDefault on a HashSet depends on enumeration order, which follows insertion only while
    /// nothing is removed; this class never removes nodes.
    /// </summary>
    public Node LastNode { get { return m_PathList.LastOrDefault(); } }
    public Node FirstNode { get { return m_PathList.FirstOrDefault(); } }
    public int NodeCount { get { return m_PathList.Count; } }
    /// <summary>
    /// A* score: cost so far plus the remaining estimate. Example: weight 4 and distance 3 give 7.
    /// </summary>
    public float Evaluation { get { return m_PathWeight + m_PathLenght; } }


    public Path()
    {
        m_PathList = new HashSet<Node>();
        m_PathWeight = 0;
        m_PathLenght = 0;
    }
    public Path(Node _startNode)
    {
        m_PathList = new HashSet<Node>();
        m_PathList.Add(_startNode);
        // Weight starts as the sum of the node weights already in the set.
        m_PathWeight = WeighThePath();
        m_PathLenght = 0;
    }
    public Path(Node _startNode, Node _endNode)
    {
        m_PathList = new HashSet<Node>();
        m_PathList.Add(_startNode);
        m_PathList.Add(_endNode);
        m_PathWeight = WeighThePath();
        m_PathLenght = 0;
    }
    public Path(Path _pathToCopy, Node _nodeToAdd)
    {
        // Copies the node set so extending one path never changes the path it came from.
        m_PathList = new HashSet<Node>(_pathToCopy.m_PathList);
        m_PathList.Add(_nodeToAdd);
        // Starts from the copied path's weight; AStarExpand then adds the new node's weight.
        m_PathWeight = _pathToCopy.Weight;
        m_PathLenght = 0;
    }

    public bool AddNode(Node _n)
    {
        return m_PathList.Add(_n);
    }
    public Node GetNode(int _index)
    {
        if (_index < m_PathList.Count)
        {
            // ElementAt walks the set from its start, so reading every index in a loop costs
            // quadratic time.
            return m_PathList.ElementAt(_index);
        }
        else
            return null;
    }
    public void AddWeight(int _weight)
    {
        m_PathWeight += _weight;
    }
    public bool Contains(Node _nd)
    {
        return m_PathList.Contains(_nd);
    }
    public void Euristique(Node m_EndNode)
    {
        m_PathLenght = ManhattanDistance(m_EndNode.Position);
    }
    private int WeighThePath()
    {
        int weight = 0;
        foreach (Node item in m_PathList)
        {

            weight += item.Weight;
        }
        return weight;
    }
    private float ManhattanDistance(Node.Int2 _position)
    {
        // Example: last node (2,3) and goal (5,1) give 3 + 2 = 5.
        return Mathf.Abs(LastNode.Position.row - _position.row) + Mathf.Abs(_position.column - LastNode.Position.column);
    }
}

/// <summary>
/// A* search on a 4-neighbour grid graph built from the board cells; open and closed lists hold
/// whole paths, not single nodes.
/// </summary>
public class PathFinder
{
    /// <summary>
    ///  the main path when we create a graph of the grid
    /// </summary>
    Node[,] m_BaseGraph;
    /// <summary>
    /// when we pass it to the openedlist in alfa star
    /// </summary>
    List<Path> m_openedList = new List<Path>();
    /// <summary>
    /// when we pass it to the closelist in alfa star
    /// </summary>
    List<Path> m_closeList = new List<Path>();

    /// <summary>
    /// just to make some width when we wanna display something
    /// </summary>
    float m_ElapsedTime;
    /// <summary>
    /// just to make some width when we wanna display something
    /// </summary>
    float m_CurrentTime;

    /// <summary>
    /// Current Node, here we try to locate our agent, it will be our starting node
    /// </summary>
    Node m_StartNode;
    /// <summary>
    /// Node we wanna get there, it will be our ending node
    /// </summary>
    Node m_EndNode;
    /// <summary>
    /// Final path from one point to another in the graph
    /// </summary>
    Path m_Path;

    /// <summary>
    /// Indices in the graph are offset by minRow and minColumn, but each node keeps its original
    /// cell position; FindPath indexes the graph directly, so it matches cells only when both
    /// minimums are 0.
    /// </summary>
    public void DefineRowAndColumn(GridSystemCell[,] cells, int minRow, int maxRow, int minColumn, int maxColumn)
    {
        int posRow = 0;
        int posColumn = 0;
        m_BaseGraph = new Node[maxRow - minRow, maxColumn - minColumn];


        for (int r = minRow; r < maxRow; r++)
        {
            for (int c = minColumn; c < maxColumn; c++)
            {
                var state = cells[r, c].GetState();

                // Only obstacle and unplayable cells are blocked; every other state costs 1.
                int weight = state == GridSystemCell.CellState.Obstacle || state == GridSystemCell.CellState.Unplayable ? 0 : 1;


                Node n = new Node(new Node.Int2(r, c), weight); // array of nodes
                m_BaseGraph[posRow, posColumn] = n;
                posColumn++;
            }
            posColumn = 0;
            posRow++;
        }

        for (int r = 0; r < m_BaseGraph.GetLength(0); r++)
        {
            for (int c = 0; c < m_BaseGraph.GetLength(1); c++)
            {
                // Blocked nodes get no neighbours, and no edges point into blocked nodes, so a
                // search never enters them.
                if (m_BaseGraph[r, c].Blocked == false)
                {
                    var list = new List<Node.Int2>();
                    list.Add(new Node.Int2(r + 1, c));
                    list.Add(new Node.Int2(r - 1, c));
                    list.Add(new Node.Int2(r, c - 1));
                    list.Add(new Node.Int2(r, c + 1));
                    foreach (Node.Int2 item in list)
                    {
                        if ((item.row >= 0 && item.row < m_BaseGraph.GetLength(0)) && (item.column >= 0 && item.column < m_BaseGraph.GetLength(1)))
                        {
                            Node n = m_BaseGraph[item.row, item.column];
                            if (n.Blocked == false)
                            {
                                m_BaseGraph[r, c].AddNode(n);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when the open list empties before the end node is reached; the start and end
    /// must lie inside the graph or indexing throws.
    /// </summary>
    public bool FindPath(Node.Int2 Start, Node.Int2 End)
    {
        DefineStart(Start.row, Start.column);
        DefineEnd(End.row, End.column);
        CreateFirstPath();
        return ExtendPath();
    }
    public Path GetShortPath()
    {
        return m_Path;
    }
    void DefineStart(int row, int column)
    {
        m_StartNode = m_BaseGraph[row, column];
    }
    void DefineEnd(int row, int column)
    {
        m_EndNode = m_BaseGraph[row, column];
    }
    void CreateFirstPath()
    {
        m_openedList.Add(new Path(m_StartNode));
    }

    void AStarExpand(Path shortPath)
    {
        foreach (var item in shortPath.LastNode.CloseNode)
        {
            if (IsAvailable(item, shortPath))
            {
                Path tempPath = new Path(shortPath, item);
                tempPath.AddWeight(item.Weight);
                tempPath.Euristique(m_EndNode);
                AddAtRightPlace(tempPath);
            }
        }
    }
    bool LastCase(Path shortPath)
    {
        return shortPath.LastNode == m_EndNode;
    }
    bool ExtendPath()
    {
        Path shortPath = null;
        do
        {
            // Removes the best-scored path, which is always at the front because the list is kept
            // sorted.
            shortPath = m_openedList.FirstOrDefault();
            m_openedList.Remove(shortPath);
            AStarExpand(shortPath);
            MoveFromOpenToClose(shortPath);
        } while (!(m_openedList.FirstOrDefault() == null || LastCase(shortPath) == true || m_openedList.Count <= 0));
        m_Path = shortPath;
        m_openedList.Clear();
        m_closeList.Clear();
        if (LastCase(shortPath))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    void AddAtRightPlace(Path p)
    {
        // Inserts before the first path with a strictly higher score, so paths with equal scores
        // stay first-in first-out.
        int result = m_openedList.FindIndex(path => path.Evaluation > p.Evaluation);

        if (result == -1)
        {

            m_openedList.Add(p);
        }
        else
        {
            m_openedList.Insert(result, p);
        }
    }
    bool IsAvailable(Node item, Path _actualPath)
    {
        return _actualPath.Contains(item) == false && CloseNotContains(item) == true;
    }
    bool CloseNotContains(Node item)
    {
        // A node counts as closed when some closed path ends on it, so a node is expanded only
        // once.
        return m_closeList.Find(pth => pth.LastNode == item) == null;
    }

    void MoveFromOpenToClose(Path _path)
    {
        m_closeList.Add(_path);
    }
}
