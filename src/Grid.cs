/*
 * Builds a 2D grid of pathfinding nodes over a rectangle and marks a cell unwalkable when a circle
 * of the node radius overlaps a collider on the collision mask. Blocked cells belonging to objects
 * tagged Destroyable are registered with that object's BreakableWall, so the wall can later toggle
 * them. World points map to cells by proportion, and neighbour lookup returns up to eight
 * surrounding cells.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grid
{
    private Vector2 _gridCenter;
    private Vector2 _gridWorldSize;
    private float _nodeRadius;
    private LayerMask _collisionMask;

    private float _nodeDiameter;
    private int _gridXSize;
    private int _gridYSize;
    public int GridXSize { get { return _gridXSize; } }
    public int GridYSize { get { return _gridYSize; } }
    public int MaxGridSize { get { return _gridXSize * _gridYSize; } }

    public Node[,] grid;

    #region Constructor

    public Grid(Vector2 gridCenter, Vector2 gridWorldSize, float nodeRadius, LayerMask collisionMask)
    {
        _gridCenter = gridCenter;
        _gridWorldSize = gridWorldSize;
        _nodeRadius = nodeRadius;
        _collisionMask = collisionMask;
        Init();
    }

    #endregion

    public void Init()
    {

        _nodeDiameter = _nodeRadius * 2;
        // Cell counts round to the nearest integer, e.g. a width of 10 with radius 0.5 gives 10
        // columns, and 10.4 would also give 10.
        _gridXSize = Mathf.RoundToInt(_gridWorldSize.x / _nodeDiameter);
        _gridYSize = Mathf.RoundToInt(_gridWorldSize.y / _nodeDiameter);
        CreateGrid();
    }

    // Grid Methods
    public Node GetNodeFromWorldPoint(Vector2 worldPoint)
    {
        // Example: for width 10 and 10 columns, x = 0 gives (0 + 5) / 10 = 0.5 and index
        // RoundToInt(9 × 0.5) = 4, since Mathf.RoundToInt rounds .5 to even; points outside are
        // clamped to the edge cells.
        float percentX = (worldPoint.x + _gridWorldSize.x * 0.5f) / _gridWorldSize.x;
        float percentY = (worldPoint.y + _gridWorldSize.y * 0.5f) / _gridWorldSize.y;
        percentX = Mathf.Clamp01(percentX);
        percentY = Mathf.Clamp01(percentY);

        int x = Mathf.RoundToInt((_gridXSize - 1) * percentX);
        int y = Mathf.RoundToInt((_gridYSize - 1) * percentY);
        return grid[x, y];
    }

    public List<Node> GetNeighbours(Node node)
    {
        List<Node> neighbours = new List<Node>();


        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                // The bounds check drops out-of-range cells, so a corner node gets three
                // neighbours and an edge node five, diagonals included.
                if (x == 0 && y == 0)
                    continue;
                int checkX = node.GridX + x;
                int checkY = node.GridY + y;

                if (checkX >= 0 && checkX < _gridXSize && checkY >= 0 && checkY < _gridYSize)
                {
                    neighbours.Add(grid[checkX, checkY]);
                }
            }
        }
        return neighbours;
    }

    private void CreateGrid()
    {
        grid = new Node[_gridXSize, _gridYSize];

        Vector2 bottomLeft = _gridCenter - Vector2.right * _gridWorldSize.x * 0.5f - Vector2.up * _gridWorldSize.y * 0.5f;

        for (int x = 0; x < _gridXSize; x++)
        {
            for (int y = 0; y < _gridYSize; y++)
            {
                // Cell centres sit half a diameter in from the bottom-left corner, e.g. radius 0.5
                // puts cell (0,0) at bottomLeft + (0.5, 0.5).
                Vector2 worldPoint = bottomLeft + Vector2.right * (x * _nodeDiameter + _nodeRadius) + Vector2.up * (y * _nodeDiameter + _nodeRadius);
                Collider2D blockingCollider = Physics2D.OverlapCircle(worldPoint, _nodeRadius, (int)_collisionMask);
                bool walkable = (blockingCollider == null);

                int nodeLayer = walkable ? 0 : blockingCollider.gameObject.layer;

                grid[x, y] = new Node(walkable, worldPoint, x, y, nodeLayer);

                // A Destroyable-tagged blocker must carry a BreakableWall whose PreGridInit has
                // already created its node list.
                if (!walkable && blockingCollider.gameObject.CompareTag("Destroyable"))
                {
                    blockingCollider.gameObject.GetComponent<BreakableWall>().AddCollidingNode(grid[x, y]);
                }
            }
        }
    }

}
