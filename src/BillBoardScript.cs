/*
 * Each frame, turns this object toward the main camera when one exists.
 */
using UnityEngine;

public class BillBoardScript : MonoBehaviour
{
    void Update()
    {
        if (Camera.main)
        {
            transform.LookAt(Camera.main.transform.position, -Vector3.up);
        }
    }
}
