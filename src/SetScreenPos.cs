/*
 * On Start, moves the object to the world x of viewport point pos on the MainCamera, keeping y and
 * z.
 */
using UnityEngine;

public class SetScreenPos : MonoBehaviour
{
    public Vector3 pos;
    Camera cam;

    void Start()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        transform.position = new Vector3(cam.ViewportToWorldPoint(pos).x, transform.position.y, transform.position.z);
    }
}
