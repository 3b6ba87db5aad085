/*
 * In play mode, spawns a strip of bubble prefabs running from this object toward endPosition. In
 * the editor, it outlines that strip with gizmos.
 */
using UnityEngine;

public class WallProto : MonoBehaviour
{
    public GameObject bubble;
    public Vector3 endPosition;
    public int width = 2;
    
    private void Start()
    {
        // Only x and y are used. forward points toward endPosition, and right is its perpendicular
        // from the cross product with the z axis: forward (0,1) gives right (1,0).
        Vector2 endPos = endPosition;
        Vector2 forward = endPos.normalized;
        Vector2 right = Vector3.Cross(forward, Vector3.forward);

        float distance = endPos.magnitude;

        // Rows sit 0.9 apart, so an endPosition 4.5 away gives 5 rows. Odd rows shift half a
        // bubble sideways so the rows interlock.
        int rowCount = Mathf.RoundToInt(distance / 0.9f);
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < rowCount; j++)
            {
                Vector3 location = (right * (i + (j % 2 == 0 ? 0 : 0.5f)) + forward * (j * 0.9f));
                Instantiate(bubble, transform.position + location, Quaternion.identity);
            }
        }
    }

    private void OnDrawGizmos()
    {
        // Outlines the rectangle that is width wide and as long as endPosition, and marks the end
        // point with a sphere.
        Vector3 right = Vector3.Cross(endPosition.normalized, Vector3.forward) * width;
        Gizmos.DrawLine(transform.position, transform.position + right);
        Gizmos.DrawLine(transform.position + right, transform.position + right + endPosition);
        Gizmos.DrawLine(transform.position + right + endPosition, transform.position + endPosition);
        Gizmos.DrawLine(transform.position + endPosition, transform.position);
        Gizmos.DrawWireSphere(transform.position + endPosition, 0.5f);
    }
}
