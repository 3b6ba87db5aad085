/*
 * Marks a node in the enemy navigation graph. Each node holds an ID that AIController filters on
 * and a hand-set neighbour list, and a link runs one way unless both ends list each other. Callers
 * step to a neighbour chosen by direction or at random, and the Scene view draws each node and its
 * links.
 */
using UnityEngine;

public class AIWayPoint : MonoBehaviour
{
    // ATTRIBUTES
    public Variables.WayPointIDs wayPointID;
    public AIWayPoint[] neighbours;

    // METHODS
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, 1f);

        if (neighbours == null) { return; }
        foreach (AIWayPoint wayPoint in neighbours)
        {
            if (wayPoint != null)
            {
                Vector3 orthogonal = (wayPoint.transform.position - transform.position).normalized;
                // The line starts one unit to the side, so two nodes that list each other draw two
                // separate lines.
                orthogonal = Vector3.Cross(orthogonal, Vector3.forward);
                Gizmos.DrawLine(transform.position + orthogonal, wayPoint.transform.position);
            }
        }
    }

    // PUBLIC METHODS
    public AIWayPoint GetBestNeighbourInDirection(Vector2 direction)
    {
        if (neighbours == null || neighbours.Length < 1) { return null; }

        int bestWayPointIndex = 0;
        // With a unit direction, every dot lies in -1..1, so the first neighbour always beats -2.
        float bestDot = -2;

        for (int i = 0; i < neighbours.Length; i++)
        {
            float currentDot = Vector2.Dot(direction, (neighbours[i].transform.position - transform.position).normalized);
            if (currentDot > bestDot)
            {
                bestWayPointIndex = i;
                bestDot = currentDot;
            }
        }

        return neighbours[bestWayPointIndex];
    }

    public AIWayPoint GetRandomNeighbour()
    {
        if (neighbours == null || neighbours.Length < 1) { return null; }
        // Int Range excludes the top, so each neighbour is equally likely.
        int randomWayPointIndex = Random.Range(0, neighbours.Length);
        return neighbours[randomWayPointIndex];
    }
}
