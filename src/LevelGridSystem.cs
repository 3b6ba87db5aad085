/*
 * Runs an A* search over a node grid built once in the constructor, and returns only the first
 * step of the route found. GetBestPointFromTo offsets both positions by the grid center and calls
 * FindPath. FindPath expands the eight neighbours of each node it takes from the open heap,
 * costing diagonal steps 14 and straight steps 10. When the target is never reached, it falls back
 * to the explored node with the smallest heuristic distance to the target and reports that through
 * foundTarget and closestPoint. Costs and parent links are written onto the grid's own nodes.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelGridSystem
{
    private Vector2 _gridCenter;
    private Vector2 _worldSize;
    private Grid _levelGrid;
    private float _nodeRadius = 1f;

    public LevelGridSystem(Vector2 gridCenter, Vector2 worldSize, float nodeRadius, LayerMask collisionMask)
    {
        _gridCenter = gridCenter;
        _worldSize = worldSize;
        _nodeRadius = nodeRadius;
        _levelGrid = new Grid(gridCenter, _worldSize, nodeRadius, collisionMask);
    }

    /// <summary>
    /// Returns the node one step after the start on the chosen route, or null when that route has
    /// no step.
    /// </summary>
    private Node FindPath(Vector2 startPosition, Vector2 endPosition, int layersToIgnore, out bool foundTarget, out Vector3 closestPoint)
    {
        Node startNode = _levelGrid.GetNodeFromWorldPoint(startPosition);
        Node targetNode = _levelGrid.GetNodeFromWorldPoint(endPosition);

        var openSet = new Heap<Node>(_levelGrid.MaxGridSize);
        HashSet<Node> closedSet = new HashSet<Node>();
        openSet.Add(startNode);

        Node currentNode = null;

        // These defaults hold unless the search exhausts the open set. bestOption tracks the
        // queued node closest to the target by heuristic, starting from the start node itself.
        foundTarget = true;
        closestPoint = targetNode.WorldPosition;
        int bestOptionHCost = GetNodesDistance(startNode, targetNode);
        Node bestOption = startNode;

        while (openSet.Count > 0)
        {
            currentNode = openSet.RemoveFirst();
            closedSet.Add(currentNode);

            //Path found
            if (currentNode == targetNode)
            {
                return RetracePath(startNode, targetNode);
            }

            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    // Skips the offset (0,0), which is the current node, leaving eight neighbours.
                    if (x != 0 || y != 0)
                    {
                        int checkX = currentNode.GridX + x;
                        int checkY = currentNode.GridY + y;

                        //If is within the range of the tilemap
                        if (checkX >= 0 && checkX < _levelGrid.GridXSize && checkY >= 0 && checkY < _levelGrid.GridYSize)
                        {
                            Node neighbour = _levelGrid.grid[checkX, checkY];

                            // A blocked neighbour is still accepted when it is the target and its
                            // layer shares a bit with layersToIgnore, so a path can end on such a
                            // cell.
                            if (neighbour.Walkable || (neighbour == targetNode && ((neighbour.Layer & layersToIgnore) != 0)))
                            {
                                if (!closedSet.Contains(neighbour))
                                {
                                    int newMovementCostToNeighbour = currentNode.gCost + GetNodesDistance(currentNode, neighbour);

                                    // Relaxes the neighbour when this route is cheaper or when it
                                    // is not yet queued.
                                    if (newMovementCostToNeighbour < neighbour.gCost || !openSet.Contains(neighbour))
                                    {
                                        neighbour.gCost = newMovementCostToNeighbour;
                                        neighbour.hCost = GetNodesDistance(neighbour, targetNode);


                                        neighbour.parent = currentNode;

                                        if (!openSet.Contains(neighbour))
                                        {
                                            // bestOption only changes when a node is first queued,
                                            // not when its cost is later improved.
                                            if (neighbour.hCost < bestOptionHCost)
                                            {
                                                bestOptionHCost = neighbour.hCost;
                                                bestOption = neighbour;
                                            }
                                            openSet.Add(neighbour);
                                        }

                                        else
                                            openSet.UpdateItem(neighbour);
                                    }

                                }
                            }

                        }
                    }
                }
            }
        }
        // Reaching this point means the open set ran empty without popping the target.
        foundTarget = false;

        //Return a path for the closest node to the endgoal
        if (bestOption != null)
        {
            closestPoint = bestOption.WorldPosition;
            return RetracePath(startNode, bestOption);
        }
        else 
            return null;
    }

    /// <summary>
    /// Walks parent links back from endNode and keeps the last node visited before startNode. For
    /// S→A→B→E it visits E, B, then A, and returns A; when endNode equals startNode it returns
    /// null.
    /// </summary>
    private Node RetracePath(Node startNode, Node endNode)
    {
        Node path = null;
        Node currentNode = endNode;

        while (currentNode != startNode)
        {
            path = currentNode;
            currentNode = currentNode.parent;
        }

        return path;
    }

    /// <summary>
    /// Octile-style distance scaled by ten: for a gap of dx=3, dy=1, one diagonal and two straight
    /// steps give 14*1 + 10*2 = 34.
    /// </summary>
    private int GetNodesDistance(Node nodeA, Node nodeB)
    {
        int distanceX = Mathf.Abs(nodeA.GridX - nodeB.GridX);
        int distanceY = Mathf.Abs(nodeA.GridY - nodeB.GridY);

        if (distanceX > distanceY)
            return 14 * distanceY + 10 * (distanceX - distanceY);
        return 14 * distanceX + 10 * (distanceY - distanceX);
    }

    /// <summary>
    /// Returns the world position of the first step toward the target, or toward the closest
    /// reachable node. It returns Vector3.zero with foundPath false when there is no step to take.
    /// </summary>
    public Vector3 GetBestPointFromTo(Vector2 startPosition, Vector2 endPosition, int layersToIgnore, out bool foundPath, out bool foundTarget, out Vector3 closestPoint)
    {
        foundPath = true;
        // Only the node lookups use the offset positions; the returned points come unchanged from
        // the nodes' WorldPosition.
        Node node = FindPath(startPosition - _gridCenter, endPosition - _gridCenter, layersToIgnore, out foundTarget, out closestPoint);

        if (node != null)
        {
            return node.WorldPosition;
        }
        else
            foundPath = false;

        return Vector3.zero;
    }
}
