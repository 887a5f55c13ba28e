/*
 * Draws a door or window plan symbol in this object's local space from a width, a depth and a
 * subtype code. Awake creates the object's own LineRenderer. DrawDoor2D then paints a white w by h
 * quad on the parent, outlines it with that renderer, and adds one child "part" per further stroke
 * of the chosen symbol, each 0.02 wide in m_Color.
 */
using UnityEngine;

public class Door2DDraw : MonoBehaviour
{

    /// <summary>
    /// AddLineRenderer also overwrites this with each new part's renderer, so after a symbol is
    /// drawn it points at the last part.
    /// </summary>
    LineRenderer lr;
    public Color m_Color = new Color(0, 0, 0);
    /// <summary>
    /// Codes 201 to 203 and 301 to 303 pick a symbol; any other value draws only the background and
    /// outline.
    /// </summary>
    public int m_doorSubType = 201;
    /// <summary>
    /// Full width and depth of the rectangle centred on the local origin; swinging and projecting
    /// symbols use m_w for their reach too.
    /// </summary>
    public float m_w = 0.7f;
    public float m_h = 0.18f;

    void Awake()
    {
        lr = AddLineRenderer(gameObject);
    }

    LineRenderer AddLineRenderer(GameObject go)
    {
        // Each call makes a new material from m_Color at this moment, so a later change of m_Color
        // does not recolour existing strokes.
        Material material = new Material(Shader.Find("Sprites/Diffuse"));
        material.color = m_Color;
        lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        lr.material = material;
        lr.startWidth = 0.02f;
        lr.endWidth = 0.02f;
        return lr;
    }

    LineRenderer AddLineRendererGameObject()
    {
        // Each stroke needs its own object because a GameObject holds only one renderer; the
        // identity local transform keeps its points in this object's space.
        GameObject go = new GameObject("part");
        go.transform.parent = transform;
        go.layer = LayerMask.NameToLayer("2DFurniture");
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;
        go.transform.localScale = Vector3.one;
        return AddLineRenderer(go);
    }

    public void DrawDoor2D()
    {
        // The outline must come before any part is added, since adding parts moves lr away from
        // this object's own renderer.
        DrawWhiteBg();
        DrawEmptyDoor();
        if (m_doorSubType == 201)//单开门
        {
            DrawSingleDoor();
        }
        else if (m_doorSubType == 202)//双开门
        {
            DrawDoubleDoor();
        }
        else if (m_doorSubType == 203)//推拉门
        {
            DrawSlidingDoor();
        }
        else if (m_doorSubType == 301)//普通的窗
        {
            DrawWindow();
        }
        else if (m_doorSubType == 302)//飘窗
        {
            DrawBayWindow();
        }
        else if (m_doorSubType == 303)//落地窗
        {
            DrawFrenchWindow();
        }
    }

    void DrawWhiteBg()
    {
        float w = m_w;
        float h = m_h;
        // The quad goes on the parent, so this object's transform does not move or mirror it;
        // reusing an existing MeshFilter and MeshRenderer makes repeated calls replace rather than
        // stack.
        GameObject go = transform.parent.gameObject;
        Vector3[] vertices = new Vector3[4]
        {
            new Vector3(-w/2,  h/2, 0),
            new Vector3( w/2,  h/2, 0),
            new Vector3( w/2, -h/2, 0),
            new Vector3(-w/2, -h/2, 0)
        };
        MeshFilter meshFilter = go.GetComponent<MeshFilter>();
        if (!meshFilter)
        {
            meshFilter = go.AddComponent<MeshFilter>();
        }
        meshFilter.mesh.vertices = vertices;
        // Two triangles split the rectangle along the diagonal from corner 0 (top left) to corner
        // 2 (bottom right).
        meshFilter.mesh.triangles = new int[6] { 0, 2, 1, 2, 0, 3 };
        MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
        if (!meshRenderer)
        {
            meshRenderer = go.AddComponent<MeshRenderer>();
        }
        Material material = new Material(Shader.Find("Unlit/Color"));
        material.color = new Color(1, 1, 1);
        meshRenderer.material = material;
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
    }

    void DrawEmptyDoor()
    {
        float w = m_w;
        float h = m_h;
        // The fifth point repeats the first to close the rectangle, as the renderer's loop option
        // is left off.
        lr.positionCount = 5;
        lr.SetPosition(0, new Vector3(-w / 2, -h / 2, 0));
        lr.SetPosition(1, new Vector3(w / 2, -h / 2, 0));
        lr.SetPosition(2, new Vector3(w / 2, h / 2, 0));
        lr.SetPosition(3, new Vector3(-w / 2, h / 2, 0));
        lr.SetPosition(4, new Vector3(-w / 2, -h / 2, 0));
    }

    void DrawSingleDoor()
    {
        float w = m_w;
        float h = m_h;
        LineRenderer lr = AddLineRendererGameObject();
        lr.positionCount = 5;
        // Leaf: a 0.08-wide rectangle on the hinge at x = w/2, standing up to y = w, i.e. the door
        // shown fully open.
        lr.SetPosition(0, new Vector3(w / 2, w, 0));
        lr.SetPosition(1, new Vector3(w / 2 - 0.08f, w, 0));
        lr.SetPosition(2, new Vector3(w / 2 - 0.08f, 0, 0));
        lr.SetPosition(3, new Vector3(w / 2, 0, 0));
        lr.SetPosition(4, new Vector3(w / 2, w, 0));
        LineRenderer lrArea = AddLineRendererGameObject();
        lrArea.positionCount = 0;
        float r = w;
        int i = 0;
        Vector3 lastPoint = Vector3.zero;
        Vector3 areaFirstPoint = Vector3.zero;
        // Swing arc about the hinge (w/2, 0) with radius w, stepped 0.1 radians from π/2: 16
        // points, the last near 3.07 rad, just short of the wall. With w = 0.7 it runs from (0.35,
        // 0.7) to about (-0.35, 0.05).
        for (float a = Mathf.PI / 2; a < Mathf.PI; a += 0.1f)
        {
            float x = r * Mathf.Cos(a);
            float y = r * Mathf.Sin(a);
            Vector3 pos = new Vector3(x + w / 2, y, 0);
            if (i == 0)
            {
                areaFirstPoint = pos;
            }
            lastPoint = pos;
            lrArea.positionCount++;
            lrArea.SetPosition(i, pos);
            i++;
        }
    }

    void DrawDoubleDoor()
    {
        float w = m_w;
        float h = m_h;
        LineRenderer lr = AddLineRendererGameObject();
        lr.positionCount = 5;
        // Right leaf is half the width high, hinged at x = w/2, so its swing reaches the centre.
        lr.SetPosition(0, new Vector3(w / 2, 0, 0));
        lr.SetPosition(1, new Vector3(w / 2, w / 2, 0));
        lr.SetPosition(2, new Vector3(w / 2 - 0.08f, w / 2, 0));
        lr.SetPosition(3, new Vector3(w / 2 - 0.08f, 0, 0));
        lr.SetPosition(4, new Vector3(w / 2, 0, 0));
        LineRenderer lrArea = AddLineRendererGameObject();
        lrArea.positionCount = 0;
        float r = w / 2;
        int i = 0;
        Vector3 lastPoint = Vector3.zero;
        Vector3 areaFirstPoint = Vector3.zero;
        for (float a = Mathf.PI / 2; a < Mathf.PI; a += 0.1f)
        {
            float x = r * Mathf.Cos(a);
            float y = r * Mathf.Sin(a);
            Vector3 pos = new Vector3(x + w / 2, y, 0);
            if (i == 0)
            {
                areaFirstPoint = pos;
            }
            lastPoint = pos;
            lrArea.positionCount++;
            lrArea.SetPosition(i, pos);
            i++;
        }
        lr = AddLineRendererGameObject();
        lr.positionCount = 5;
        lr.SetPosition(0, new Vector3(-w / 2, 0, 0));
        lr.SetPosition(1, new Vector3(-w / 2, w / 2, 0));
        lr.SetPosition(2, new Vector3(-w / 2 + 0.08f, w / 2, 0));
        lr.SetPosition(3, new Vector3(-w / 2 + 0.08f, 0, 0));
        lr.SetPosition(4, new Vector3(-w / 2, 0, 0));
        lrArea = AddLineRendererGameObject();
        lrArea.positionCount = 0;
        r = w / 2;
        i = 0;
        lastPoint = Vector3.zero;
        areaFirstPoint = Vector3.zero;
        // The left arc runs the other way, from (0, 0) at a = 0 up toward the left leaf's tip at
        // (-w/2, w/2), so both arcs meet at the middle.
        for (float a = 0; a < Mathf.PI / 2; a += 0.1f)
        {
            float x = r * Mathf.Cos(a);
            float y = r * Mathf.Sin(a);
            Vector3 pos = new Vector3(x - w / 2, y, 0);
            if (i == 0)
            {
                areaFirstPoint = pos;
            }
            lastPoint = pos;
            lrArea.positionCount++;
            lrArea.SetPosition(i, pos);
            i++;
        }
    }

    void DrawSlidingDoor()
    {
        float w = m_w;
        float h = m_h;
        LineRenderer lr = AddLineRendererGameObject();
        lr.positionCount = 5;
        // Two panels, each three quarters of w and h/4 deep: one below the centre line from x =
        // -w/4 to w/2, one above from -w/2 to w/4. With w = 0.7, h = 0.18 they overlap from x =
        // -0.175 to 0.175.
        lr.SetPosition(0, new Vector3(w / 2, 0, 0));
        lr.SetPosition(1, new Vector3(w / 2, -h / 4, 0));
        lr.SetPosition(2, new Vector3(-w / 4, -h / 4, 0));
        lr.SetPosition(3, new Vector3(-w / 4, 0, 0));
        lr.SetPosition(4, new Vector3(w / 2, 0, 0));
        lr = AddLineRendererGameObject();
        lr.positionCount = 5;
        lr.SetPosition(0, new Vector3(-w / 2, 0, 0));
        lr.SetPosition(1, new Vector3(-w / 2, h / 4, 0));
        lr.SetPosition(2, new Vector3(w / 4, h / 4, 0));
        lr.SetPosition(3, new Vector3(w / 4, 0, 0));
        lr.SetPosition(4, new Vector3(-w / 2, 0, 0));
    }

    void DrawWindow()
    {
        float w = m_w;
        float h = m_h;
        LineRenderer lr = AddLineRendererGameObject();
        lr.positionCount = 2;
        // Two lines a quarter of the depth either side of the centre, across the full width.
        lr.SetPosition(0, new Vector3(-w / 2, h / 4, 0));
        lr.SetPosition(1, new Vector3(w / 2, h / 4, 0));
        lr = AddLineRendererGameObject();
        lr.positionCount = 2;
        lr.SetPosition(0, new Vector3(-w / 2, -h / 4, 0));
        lr.SetPosition(1, new Vector3(w / 2, -h / 4, 0));
    }

    void DrawBayWindow()
    {
        float w = m_w;
        float h = m_h;
        LineRenderer lr = AddLineRendererGameObject();
        lr.positionCount = 9;
        // Outer and inner outline of the bay as one closed path: up to y = w/2, across, down, then
        // back along a 0.08 inset.
        lr.SetPosition(0, new Vector3(-w / 2, 0, 0));
        lr.SetPosition(1, new Vector3(-w / 2, w / 2, 0));
        lr.SetPosition(2, new Vector3(w / 2, w / 2, 0));
        lr.SetPosition(3, new Vector3(w / 2, 0, 0));
        lr.SetPosition(4, new Vector3(w / 2 - 0.08f, 0, 0));
        lr.SetPosition(5, new Vector3(w / 2 - 0.08f, w / 2 - 0.08f, 0));
        lr.SetPosition(6, new Vector3(-w / 2 + 0.08f, w / 2 - 0.08f, 0));
        lr.SetPosition(7, new Vector3(-w / 2 + 0.08f, 0, 0));
        lr.SetPosition(8, new Vector3(-w / 2, 0, 0));
        lr = AddLineRendererGameObject();
        lr.positionCount = 4;
        // Middle line halfway between the outer and inner outlines, left open at y = 0.
        lr.SetPosition(0, new Vector3(-w / 2 + 0.04f, 0, 0));
        lr.SetPosition(1, new Vector3(-w / 2 + 0.04f, w / 2 - 0.04f, 0));
        lr.SetPosition(2, new Vector3(w / 2 - 0.04f, w / 2 - 0.04f, 0));
        lr.SetPosition(3, new Vector3(w / 2 - 0.04f, 0, 0));
    }

    void DrawFrenchWindow()
    {
        float w = m_w;
        float h = m_h;
        LineRenderer lr = AddLineRendererGameObject();
        lr.positionCount = 2;
        lr.SetPosition(0, new Vector3(-w / 2, h / 4, 0));
        lr.SetPosition(1, new Vector3(w / 2, h / 4, 0));
        lr = AddLineRendererGameObject();
        lr.positionCount = 2;
        lr.SetPosition(0, new Vector3(-w / 2, -h / 4, 0));
        lr.SetPosition(1, new Vector3(w / 2, -h / 4, 0));
        lr = AddLineRendererGameObject();
        lr.positionCount = 2;
        // The same two lines as a plain window, joined by a vertical stroke at x = 0.
        lr.SetPosition(0, new Vector3(0, -h / 4, 0));
        lr.SetPosition(1, new Vector3(0, h / 4, 0));
    }
}
