/*
 * Holds one grid cell's walkability, world position and indices, together with the cost fields and
 * parent link used during path search, and orders nodes for a heap through CompareTo.
 */
using Variables;
using UnityEngine;

public class Node : IHeapItem<Node>
{

    public bool Walkable { get; private set; }
    public int Layer { get; private set; }

    public Vector3 WorldPosition { get; private set; }

    public int GridX { get; private set; }
    public int GridY { get; private set; }
    public int gCost;
    public int hCost;
    public Node parent;

    private int _heapIndex;

    public Node(bool _walkable, Vector3 _worldPosition, int gridX, int gridY, int _layer)
    {
        Walkable = _walkable;
        Layer = _layer;
        WorldPosition = _worldPosition;
        GridX = gridX;
        GridY = gridY;
    }

    public int fCost
    {
        get
        {
            return gCost + hCost;
        }
    }


    public int HeapIndex
    {
        get
        {
            return _heapIndex;
        }
        set
        {
            _heapIndex = value;
        }
    }

    /// <summary>
    /// Lower fCost ranks higher because the result is negated, and lower hCost breaks ties; e.g.
    /// fCost 10 against 14 compares as -1, which becomes 1.
    /// </summary>
    public int CompareTo(Node nodeToCompare)
    {
        int compare = fCost.CompareTo(nodeToCompare.fCost);
        if (compare == 0)
        {
            compare = hCost.CompareTo(nodeToCompare.hCost);

        }
        return -compare;

    }

    public void IsNowWalkable()
    {
        Walkable = true;
    }

    public void IsNowNotWalkable()
    {
        Walkable = false;
    }
}
