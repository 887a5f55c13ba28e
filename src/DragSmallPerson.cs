/*
 * Moves this character toward the ground point tapped with one finger, as long as that point lies
 * inside one of the floor polygons. EasyTouch_On_TouchUp turns a tap into a new endPoint, and
 * Update walks the transform toward it a fixed step each frame. CheckCanMove does the floor test
 * and also records the matching room in UILogic.SelectedRoomID. A tap on ground outside every
 * floor posts CLOSE_MAP_CAMERA instead of moving. The touch-up handler is subscribed to the static
 * EasyTouch event in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using HedgehogTeam.EasyTouch;

/// <summary>
/// 小人拖拽
/// </summary>
public class DragSmallPerson : MonoBehaviour
{
    /// <summary>
    /// 拖拽的相机
    /// </summary>
    public Camera targetCamera;

    /// <summary>
    /// 是否选中的物体
    /// </summary>
    bool isSelect;

    /// <summary>
    /// 是否拖拽
    /// </summary>
    bool isDrag;

    /// <summary>
    /// 目标位置
    /// </summary>
    Vector3 endPoint;

    /// <summary>
    /// 相对地板高度
    /// </summary>
    public float height = 4;

    public void SetTargetCamera(Camera c)
    {
        targetCamera = c;
    }

    private void Awake()
    {
        isSelect = false;
        isDrag = false;
        // This overwrites any camera set in the inspector; call SetTargetCamera after Awake to use
        // another camera.
        targetCamera = Camera.main;
        endPoint = transform.position;
    }

    private void Update()
    {
        // Steps 0.5 units per frame, not scaled by frame time, and snaps once within 0.5. For
        // example, at distance 1.2 one step leaves 0.7, the next leaves 0.2, and the next frame
        // snaps onto endPoint.
        if ((transform.position - endPoint).magnitude <= 0.5f)
        {
            transform.position = endPoint;
        }
        else
        {
            Vector3 dir = (endPoint - transform.position).normalized;
            transform.position += dir * 0.5f;
        }
    }

    private void OnEnable()
    {
        // Resetting the target here keeps a re-enabled object from walking back to a target left
        // from before it was disabled.
        endPoint = transform.position;
        EasyTouch.On_TouchUp += EasyTouch_On_TouchUp;
    }

    private void OnDisable()
    {
        // Finishes any pending move at once so the object is at its target while disabled.
        transform.position = endPoint;
        UnregisterTouchEvent();
    }

    private void OnDestory()
    {
        transform.position = endPoint;
        UnregisterTouchEvent();
    }

    void UnregisterTouchEvent()
    {
        EasyTouch.On_TouchUp -= EasyTouch_On_TouchUp;
    }

    void EasyTouch_On_TouchUp(Gesture gesture)
    {
        // A touch-up that ends a drag only clears isDrag and leaves the target unchanged.
        if (isDrag)
        {
            isDrag = false;
            return;
        }

        if (PopupManager.IsPopupWindowOpen())
        {
            //弹出框开启状态
            return;
        }

        if (targetCamera == null)
        {
            return;
        }

        //单指触碰
        if (gesture.touchCount == 1)
        {
            Vector2 pos = gesture.position;
            RaycastHit hit;
            //以下只作用于地面的一层
            Ray ray = targetCamera.ScreenPointToRay(pos);
            // The mask makes the ray ignore every collider outside the "Ground" layer, so the
            // character or furniture cannot block a tap on the floor.
            bool isHit = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Ground"));
            if (isHit)
            {
                //20151125 判断是否超出家庭围墙
                if (CheckCanMove(new Vector2(hit.point.x, hit.point.z)))
                {
                    // The Y value comes from height, not from the hit point, so the character
                    // always moves at that fixed height whatever the floor's own height.
                    endPoint = new Vector3(hit.point.x, height, hit.point.z);
                }
                else
                {
                    NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.CLOSE_MAP_CAMERA, null, this));
                }
                    
            }
        }
    }



    #region 拖拽的方式控制小人位置无效

    void EasyTouch_On_DragStart(Gesture gesture)
    {
        if (PopupManager.IsPopupWindowOpen())
        {
            return;
        }
        if (targetCamera == null)
        {
            return;
        }
        if (gesture.touchCount == 1)
        {
            Vector2 pos = gesture.startPosition;
            RaycastHit hit;
            //只检测小人
            Ray ray = targetCamera.ScreenPointToRay(pos);
            // The hit counts only when it is this object's collider on the "DragSmallPerson"
            // layer.
            bool isHit = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("DragSmallPerson"));
            //点中当前的物体
            if (isHit && hit.collider.gameObject == this.gameObject)
            {
                isSelect = true;
                NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER,null,this));
            }
        }
    }

    void EasyTouch_On_Drag(Gesture gesture)
    {
        isDrag = true;
        if (!isSelect)
        {
            return;
        }
        if (targetCamera == null)
        {
            return;
        }
        //单指触碰
        if (gesture.touchCount == 1)
        {
            Vector2 pos = gesture.position;
            RaycastHit hit;
            //以下只作用于地面的一层
            Ray ray = targetCamera.ScreenPointToRay(pos);
            bool isHit = Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("Ground"));
            if (isHit)
            {
                //20151125 判断是否超出家庭围墙
                if (CheckCanMove(new Vector2(hit.point.x, hit.point.z)))
                {
                        // Same floor check and fixed height as the tap path, so the target follows
                        // the finger only while it stays over a floor.
                        endPoint = new Vector3(hit.point.x, height, hit.point.z);
                }
            }
        }
    }

    void EasyTouch_On_DragEnd(Gesture gesture)
    {
        isSelect = false;
        NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.SHOW_UI_LAYER, null, this));
    }

    #endregion

    /// <summary>
    /// 判断是否超出边界
    /// </summary>
    /// <returns><c>true</c>, if can move was checked, <c>false</c> otherwise.</returns>
    /// <param name="pos">目标位置(x,z)</param>
    public bool CheckCanMove(Vector2 pos)
    {
        //将其拖拽后的位置与墙壁呈现的多边形进行判定，看其是否在某地板的范围内
        //拖拽到房子的哪一层 就 returnTrue
        GameObject floors = GameObject.Find("floors");
        // The first floor child whose polygon contains the point wins, and the search stops there.
        for (int i = 0; i < floors.transform.childCount; i++)
        {
            Transform floor = floors.transform.GetChild(i);
            // The mesh vertices are flattened onto the XZ plane to form the polygon passed to
            // CreateWorld.IsPointInPolygon.
            Vector3[] vertsArray = floor.GetComponent<MeshCollider>().sharedMesh.vertices;
            Vector2[] vert2Array = new Vector2[vertsArray.Length];
            for (int j = 0; j < vert2Array.Length; j++)
            {
                vert2Array[j] = new Vector2(vertsArray[j].x, vertsArray[j].z);
            }
            if (CreateWorld.IsPointInPolygon(vert2Array, pos))
            {
                // Takes the text after the first '-' in the floor's name, e.g. "floor-12" gives
                // "12". A name without '-' gives IndexOf -1, so Substring(0) keeps the whole name.
                UILogic.SelectedRoomID = floor.name.Substring(floor.name.IndexOf("-") + 1);
                Debug.Log("更新当前人物所在房间roomID = " + UILogic.SelectedRoomID);
                return true;
            }
        }
        // No room ID is written when no floor contains the point.
        return false;
    }
}
