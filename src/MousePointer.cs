/*
 * Keeps this object under the mouse cursor in world space.
 */
using UnityEngine;

public class MousePointer : MonoBehaviour
{
    void Update()
    {
        // The Vector2 cast drops z, so the object stays at z = 0.
        transform.position = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }
}
