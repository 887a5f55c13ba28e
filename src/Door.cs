/*
 * Builds a flat plan symbol for this door under a child named "2D", lifted by the storey height
 * plus 0.2 above the given position. A "Gizmos" child under it gets a Door2DDraw whose width,
 * depth and subtype are set before DrawDoor2D, so the drawing uses these values and not the
 * defaults.
 */
using UnityEngine;
using LitJson;
using DG.Tweening;

public class Door : MonoBehaviour
{
    public void Create2DSprite(int doorSubtype, Vector3 pos, float w, float h)
    {
        GameObject go2d = new GameObject("2D");
        go2d.transform.parent = transform;
        go2d.layer = LayerMask.NameToLayer("2DFurniture");
        go2d.transform.position = pos + new Vector3(0, CreateWorld.worldStoreyHeight + 0.2f, 0);
        // Inverse x and y scale cancels this door's own scaling: a door scaled (2, 0.5, 1) gives
        // (0.5, 2, 1), so the symbol keeps its given size.
        go2d.transform.localScale = new Vector3(1 / transform.localScale.x, 1 / transform.localScale.y, 1);
        go2d.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        //add gizmos to show directions
        GameObject gogizmo = new GameObject("Gizmos");
        gogizmo.transform.parent = go2d.transform;
        gogizmo.layer = LayerMask.NameToLayer("2DFurniture");
        gogizmo.transform.localPosition = new Vector3(0, 0, 0.01f);
        gogizmo.transform.localEulerAngles = Vector3.zero;
        // Flipping y mirrors every stroke across the wall line; the white quad sits on the "2D"
        // parent and is symmetric, so it is unaffected.
        gogizmo.transform.localScale = new Vector3(1, -1, 1);
        Door2DDraw door2dDraw = gogizmo.GetComponent<Door2DDraw>();
        if (!door2dDraw)
        {
            // A fresh object has no Door2DDraw, so this add always runs, and its Awake creates the
            // outline renderer before the fields below are set.
            door2dDraw = gogizmo.AddComponent<Door2DDraw>();
        }
        door2dDraw.m_w = w;
        door2dDraw.m_h = h;
        door2dDraw.m_doorSubType = doorSubtype;
        door2dDraw.DrawDoor2D();
    }
}
