using Variables;
using UnityEngine;

public class InitInverted2DEdges : MonoBehaviour
{
    public int NumEdges;  // Number of lines to approximate lightCircle

    /// <summary>
    /// Builds a closed loop of NumEdges segments on a circle of radius diameter / 2 around the
    /// local origin.
    /// </summary>
    public void Init(float diameter)
    {
        // Get the collider
        EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();

        // Create array of Vector2
        Vector2[] points = new Vector2[NumEdges + 1];

        // Create points
        float angle;
        float x, y;
        float radius = diameter * 0.5f;

        for (int i = 0; i < NumEdges; i++)
        {
            // With NumEdges 4 and diameter 2, the points are (1,0), (0,1), (-1,0), (0,-1), and the
            // extra last slot repeats (1,0).
            angle = (Mathf.PI * 2f) * i / NumEdges;
            x = radius * Mathf.Cos(angle);
            y = radius * Mathf.Sin(angle);
            points[i] = new Vector2(x, y);
        }

        // Loop the first point
        points[NumEdges] = points[0];

        // Assign points to collider
        edgeCollider.points = points;
    }
}
