/*
 * Marks one pane with its row and strength, gives the top centre of its collider as the landing
 * point, and breaks by deactivating its object.
 */
using UnityEngine;

public class GlassCheck : MonoBehaviour
{
    public int rowIndex;
    public bool isStrong;

    // Top centre of the pane's collider.
    public Vector3 GetLandingPoint()
    {
        Bounds bounds = GetComponent<Collider>().bounds;
        return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
    }

    public void Break()
    {
        Debug.Log($"Стекло разбилось: ряд {rowIndex}");
        gameObject.SetActive(false);
    }
}
