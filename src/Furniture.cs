/*
 * Handles 2D plan-view editing of one furniture piece. Create2DSprite builds a child sprite with a
 * trigger collider that EasyTouch gestures can pick. A tap changes selection through IsChosen,
 * which moves scene-wide handle objects (rotation, board, distance) onto the chosen sprite and
 * sizes them to the piece's width and height. A drag that starts on the sprite moves the piece
 * over the "2DBigGround" layer, and PositionModify keeps it in a room or slides it along walls. A
 * drag on the rotation handle turns the piece about Y with snapping, and a drag on a board edge or
 * corner rescales it. Notifications tell listeners to hide or show UI layers, report drag state
 * and request auto-scroll, and SaveManager records a step at the start and end of a drag that
 * acted on the piece.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HedgehogTeam.EasyTouch;

public class Furniture : MonoBehaviour {
	/// <summary>
	/// SetProperties sets this. ResetWhenCopy replaces it with a freshly generated value.
	/// </summary>
	public string ID;
	public string ItemNo;
    /// <summary>
    /// PositionModify writes this. It holds the text after the first '-' in the name of the floor
    /// whose polygon contains the piece's centre, or an empty string when no floor contains it.
    /// </summary>
    public string roomName;

    /// <summary>
    /// Current plan size in world units. It drives the board outline, handle positions, label text,
    /// ruler geometry and the bounding box used for room checks. Create2DSprite, SetFurnitureSize
    /// and edge or corner drags change it.
    /// </summary>
    private float m_2dPicWidth;
    private float m_2dPicHeight;
    /// <summary>
    /// Resize limits: a quarter of the size given to Create2DSprite or SetFurnitureSize, but never
    /// below 0.1. For example, w = 2 gives 0.5 and w = 0.2 gives 0.1. A resize drag must exceed the
    /// limit to take effect.
    /// </summary>
    private float m_min_2dPicWidth;
    private float m_min_2dPicHeight;

    /// <summary>
    /// The "2D" child sprite. It is null until Create2DSprite or ResetWhenCopy runs, and the touch
    /// handlers return early while it is null.
    /// </summary>
    private GameObject m_obj2d;
    private Camera m_2dEditCamera;
    /// <summary>
    /// References to scene objects found by name while the piece is chosen. They are cleared on
    /// unselect. The drag code compares the picked object against m_rotationSprite to detect
    /// rotation.
    /// </summary>
    private GameObject m_rotationSprite;
    private GameObject m_boardSprite;
    private GameObject m_distanceSprite;

    private bool m_isChosen;
    /// <summary>
    /// Set to true by a DragStart that picked the sprite, the rotation handle or a board handle,
    /// and reset by DragEnd. On_Drag ignores every event while it is false.
    /// </summary>
    private bool isSelect;
    /// <summary>
    /// Backing field for IsDrag. Awake writes it directly, so no notification is posted at startup.
    /// </summary>
    private bool isDrag;
    /// <summary>
    /// For a move, the screen-pixel offset from the sprite centre to the touch start. The piece
    /// keeps that grip point under the finger instead of snapping its centre to the finger.
    /// </summary>
    private Vector2 dragStartOffset;
    /// <summary>
    /// The piece's Y angle minus the touch angle at drag start. This makes rotation follow the
    /// finger's change in angle rather than its absolute direction.
    /// </summary>
    private float dragStartAngleOffset;  

    /// <summary>
    /// Nothing visual happens while m_obj2d is null. Setting true tints the sprite cyan, attaches
    /// and lays out the handles from the current size, refreshes labels and rulers, and posts
    /// SHOW_UI_FURNITURE_SELECTED_LAYER. Resize drags set it to true again just to re-lay out the
    /// handles. Setting false restores white and drops the references, but the handle objects keep
    /// their current parent.
    /// </summary>
    public bool IsChosen{
        set{
            m_isChosen = value;
            if (m_obj2d) {
                SpriteRenderer sr = m_obj2d.GetComponent<SpriteRenderer> ();
                if (m_isChosen) {
                    sr.color = new Color (0f, 1f, 1f, 1f);
                    //rotation
                    Vector3 btSize = m_obj2d.GetComponent<BoxCollider> ().size;
                    GameObject rotationSprite = GameObject.Find ("2DFurnitureRotationSprite");
                    rotationSprite.transform.parent = m_obj2d.transform;
                    rotationSprite.transform.localPosition = new Vector3 (0f, btSize.y / 2, 0f);
                    // Raises the handle in world Y by the storey height plus 1. That is between
                    // the board (plus 0.9) and the rulers (plus 1.1).
                    rotationSprite.transform.position += new Vector3 (0f, (float)CreateWorld.worldStoreyHeight + 1f, 0f);
                    rotationSprite.transform.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, 0f));

                    // Dividing local scale by lossy scale cancels the parents' scale, so the
                    // handle keeps world scale 1 despite the sprite's 50x scale. For example,
                    // local 1 under a total parent scale of 50 gives lossy 50, so the new local
                    // scale is 0.02.
                    float x = rotationSprite.transform.localScale.x / rotationSprite.transform.lossyScale.x;
                    float y = rotationSprite.transform.localScale.y / rotationSprite.transform.lossyScale.y;
                    float z = rotationSprite.transform.localScale.z / rotationSprite.transform.lossyScale.z;
                    rotationSprite.transform.localScale = new Vector3 (x, y, z);   //keep world local scale in 1
                    m_rotationSprite = rotationSprite;

                    ////board
                    GameObject boardSprite = GameObject.Find ("2DFurnitureBoardSprite");
                    boardSprite.transform.parent = m_obj2d.transform;
                    boardSprite.transform.localPosition = new Vector3 (0f, 0f, 0f);
                    boardSprite.transform.position += new Vector3 (0f, (float)CreateWorld.worldStoreyHeight + 0.9f, 0f);
                    boardSprite.transform.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, 0f));

                    // Same scale cancellation as for the rotation handle, applied to the board.
                    x = boardSprite.transform.localScale.x / boardSprite.transform.lossyScale.x;
                    y = boardSprite.transform.localScale.y / boardSprite.transform.lossyScale.y;
                    z = boardSprite.transform.localScale.z / boardSprite.transform.lossyScale.z;
                    boardSprite.transform.localScale = new Vector3 (x, y, z);   //keep world local scale in 1

                    // Five LineRenderer points trace the board outline around the picture. The
                    // half-extent (w + 0.3) / 2 pads each side by 0.15, and each point is then
                    // pulled in by 0.1 (0.05 or 0.15 at some points). For w = 2 the x values are
                    // ±1.05. The fifth point returns near the first corner.
                    boardSprite.GetComponent<LineRenderer> ().SetPosition (0, new Vector3 (-(m_2dPicWidth+0.3f) / 2 + 0.1f, -(m_2dPicHeight+0.3f) / 2 + 0.05f, 0f));
                    boardSprite.GetComponent<LineRenderer> ().SetPosition (1, new Vector3 (-(m_2dPicWidth+0.3f) / 2 + 0.1f, (m_2dPicHeight+0.3f) / 2 - 0.1f, 0f));
                    boardSprite.GetComponent<LineRenderer> ().SetPosition (2, new Vector3 ((m_2dPicWidth+0.3f) / 2 - 0.1f, (m_2dPicHeight+0.3f) / 2 - 0.1f, 0f));
                    boardSprite.GetComponent<LineRenderer> ().SetPosition (3, new Vector3 ((m_2dPicWidth+0.3f) / 2 - 0.1f, -(m_2dPicHeight+0.3f) / 2 + 0.1f, 0f));
                    boardSprite.GetComponent<LineRenderer> ().SetPosition (4, new Vector3 (-(m_2dPicWidth+0.3f) / 2 + 0.15f, -(m_2dPicHeight+0.3f) / 2 + 0.1f, 0f));

                    m_boardSprite = boardSprite;
                    // Children are matched by name. Edge handles go to the midpoints of the padded
                    // rectangle with a length of two thirds of that side (size / 1.5), and their
                    // colliders are set to match. For h = 1.5, the left and right handles are 1
                    // unit tall. Corner handles are only repositioned, and other children are left
                    // untouched.
                    for (int i = 0; i < boardSprite.transform.childCount; i++) {
                        Transform childT = boardSprite.transform.GetChild (i);
                        if (childT.name == "right") {
                            childT.transform.localPosition = new Vector3 ((m_2dPicWidth+0.3f) / 2, 0f, 0f);
                            childT.GetComponent<SpriteRenderer> ().size = new Vector2 (0.25f, 1f * m_2dPicHeight/1.5f);
                            childT.GetComponent<BoxCollider> ().size = new Vector3 (0.25f, 1f * m_2dPicHeight/1.5f, 0.2f);
                        } else if (childT.name == "left") {
                            childT.transform.localPosition = new Vector3 (-(m_2dPicWidth+0.3f) / 2, 0f, 0f);
                            childT.GetComponent<SpriteRenderer> ().size = new Vector2 (0.25f, 1f * m_2dPicHeight/1.5f);
                            childT.GetComponent<BoxCollider> ().size = new Vector3 (0.25f, 1f * m_2dPicHeight/1.5f, 0.2f);
                        } else if (childT.name == "top") {
                            childT.transform.localPosition = new Vector3 (0f, (m_2dPicHeight+0.3f) / 2, 0f);
                            childT.GetComponent<SpriteRenderer> ().size = new Vector2 (1f * m_2dPicWidth/1.5f, 0.25f);
                            childT.GetComponent<BoxCollider> ().size = new Vector3 (1f * m_2dPicWidth/1.5f, 0.25f, 0.2f);
                        } else if (childT.name == "bottom") {
                            childT.transform.localPosition = new Vector3 (0f, -(m_2dPicHeight+0.3f) / 2, 0f);
                            childT.GetComponent<SpriteRenderer> ().size = new Vector2 (1f * m_2dPicWidth/1.5f, 0.25f);
                            childT.GetComponent<BoxCollider> ().size = new Vector3 (1f * m_2dPicWidth/1.5f, 0.25f, 0.2f);
                        } else if (childT.name == "top-right") {
                            childT.transform.localPosition = new Vector3 ((m_2dPicWidth+0.3f) / 2, (m_2dPicHeight+0.3f) / 2, 0f);
                        } else if (childT.name == "top-left") {
                            childT.transform.localPosition = new Vector3 (-(m_2dPicWidth+0.3f) / 2, (m_2dPicHeight+0.3f) / 2, 0f);
                        } else if (childT.name == "bottom-left") {
                            childT.transform.localPosition = new Vector3 (-(m_2dPicWidth+0.3f) / 2, -(m_2dPicHeight+0.3f) / 2, 0f);
                        } else if (childT.name == "bottom-right") {
                            childT.transform.localPosition = new Vector3 ((m_2dPicWidth+0.3f) / 2, -(m_2dPicHeight+0.3f) / 2, 0f);
                        }
                    }
                    //distance
                    GameObject distanceSprite = GameObject.Find("2DFurnitureDistanceSprite");
                    // The distance sprite is only referenced here, not reparented. AdjuestRule
                    // positions it over the sprite on each call.
                    m_distanceSprite = distanceSprite;

                    Canvas ca = boardSprite.GetComponentInChildren<Canvas>();
                    RectTransform rt = ca.GetComponent<RectTransform>();
                    // The board canvas takes the picture's plan size.
                    rt.sizeDelta = new Vector2(m_2dPicWidth, m_2dPicHeight);
                    // These three read m_boardSprite and m_distanceSprite, so they must run after
                    // both are assigned above.
                    AdjuestTextSize();
                    AdjuestTextValue();
                    AdjuestRule();

                    //show layer
                    NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.SHOW_UI_FURNITURE_SELECTED_LAYER, null, this));
                } else {
                    sr.color = new Color (1f,1f,1f,1f);
                    m_rotationSprite = null;
                    m_boardSprite = null;
                    m_distanceSprite = null;
                }
            }
        }
        get{ 
            return m_isChosen;
        }
    }

    /// <summary>
    /// Every assignment posts FURNITURE_IS_DRAG with "sta" set to "true" or "false", even if the
    /// value did not change. On_Drag assigns true on every move event.
    /// </summary>
    private bool IsDrag {
        set {
            isDrag = value;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (isDrag) {
                dic.Add("sta", "true");
            } else {
                dic.Add("sta", "false");
            }
            NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.FURNITURE_IS_DRAG, dic, this));
        }
        get {
            return isDrag;
        }
    }

	void Awake () {
        isSelect = false;
        isDrag = false;
        GameObject CC = GameObject.Find ("CameraController");
        // Requires a scene object "CameraController" with a child "2DEditCamera" that has a
        // Camera.
        m_2dEditCamera = CC.transform.FindChild ("2DEditCamera").GetComponent<Camera> ();
    }

    void Start () {
        // OnEnable has already subscribed by the time Start runs. If the 2D edit camera is
        // inactive, disabling here runs OnDisable, which unsubscribes. Gestures are therefore
        // handled only while that camera is active.
        this.enabled = m_2dEditCamera.gameObject.activeSelf;
    }

    void OnEnable () {
        // EasyTouch events are static, so every enabled piece receives every gesture. Each handler
        // filters by the picked object.
        EasyTouch.On_TouchUp += EasyTouch_On_TouchUp;
        EasyTouch.On_DragStart += EasyTouch_On_DragStart;
        EasyTouch.On_Drag += EasyTouch_On_Drag;
        EasyTouch.On_DragEnd += EasyTouch_On_DragEnd;
    }

    void OnDisable () {
        UnregisterTouchEvent ();
    }
    
    void OnDestory () {
        UnregisterTouchEvent ();
    }

    /// <summary>
    /// Removes the four handlers that OnEnable added.
    /// </summary>
    private void UnregisterTouchEvent () {
        EasyTouch.On_TouchUp -= EasyTouch_On_TouchUp;
        EasyTouch.On_DragStart -= EasyTouch_On_DragStart;
        EasyTouch.On_Drag -= EasyTouch_On_Drag;
        EasyTouch.On_DragEnd -= EasyTouch_On_DragEnd;
    }

    /// <summary>
    /// w and h become the plan size and resize limits. The sprite is placed just above pos at the
    /// given height. Its trigger collider takes the x and y of this object's BoxCollider divided by
    /// 50, which cancels the sprite's 50x scale so the trigger matches that collider's footprint.
    /// IsChosen = false at the end resets the tint to white.
    /// </summary>
    public void Create2DSprite (Texture2D texture, Vector3 pos, float height, float w, float h) {
        m_2dPicWidth = w;
        m_2dPicHeight = h;
        m_min_2dPicWidth = Mathf.Max (0.25f * w, 0.1f);
        m_min_2dPicHeight = Mathf.Max (0.25f * h, 0.1f);
        
        GameObject sprite = new GameObject ("2D");
        sprite.transform.parent = this.transform;
        sprite.layer = LayerMask.NameToLayer ("2DFurniture");

        // The sprite uses the whole texture, pivoted at its centre.
        Sprite st = Sprite.Create (texture, new Rect (0.0f, 0.0f, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
        SpriteRenderer sr = sprite.AddComponent<SpriteRenderer> ();
        sr.sprite = st;

        sprite.transform.position = pos + new Vector3 (0f, height + 0.01f, 0f);
        sprite.transform.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, 0f));
        // Collider sizes below are divided by 50 to compensate for this scale.
        sprite.transform.localScale = new Vector3 (50f, 50f, 50f);

        BoxCollider boxCollidor = sprite.AddComponent<BoxCollider> ();
        boxCollidor.isTrigger = true;
        boxCollidor.center = new Vector3 (0f, 0f, 0f);
        // This object must carry a BoxCollider.
        boxCollidor.size = new Vector3 (this.transform.GetComponent<BoxCollider> ().size.x / 50f, this.transform.GetComponent<BoxCollider> ().size.y / 50f,0.2f);

        m_obj2d = sprite;
        IsChosen = false;
    }

    public void SetProperties (string id, string itemNo) {
        ID = id;
        ItemNo = itemNo;
        // PositionModify runs here only for its side effect of setting roomName. Its returned
        // position is discarded.
        PositionModify (this.transform.position);
    }

    /// <summary>
    /// Prepares a copied piece. It gets a new ID and size, re-finds the "2D" child and resets
    /// selection. It then destroys every child of the copied sprite, so handle copies that came
    /// along with the object do not stay attached.
    /// </summary>
    public void ResetWhenCopy (float w, float h) {
        ID = DES.GenerateUUID ();
        SetFurnitureSize (w, h);
        GameObject sprite = this.transform.FindChild ("2D").gameObject;
        m_obj2d = sprite;
        IsChosen = false;
        // The loop runs backwards from the last child; Destroy is deferred, so the child count
        // does not shrink during the loop.
        for (int i = sprite.transform.childCount - 1; i >= 0; i--) {
            Destroy (sprite.transform.GetChild (i).gameObject);
        }
        m_rotationSprite = null;
        m_boardSprite = null;
        m_distanceSprite = null;
    }

    /// <summary>
    /// Reflects any resize drags, so it can differ from the size passed in at creation.
    /// </summary>
    public Vector2 GetFurnitureSize () {
        return new Vector2 (m_2dPicWidth, m_2dPicHeight);
    }

    /// <summary>
    /// Updates only the stored size and limits. It does not rescale the transform or refresh the
    /// handles.
    /// </summary>
    public void SetFurnitureSize (float w, float h) {
        m_2dPicWidth = w;
        m_2dPicHeight = h;
        m_min_2dPicWidth = Mathf.Max (0.25f * w, 0.1f);
        m_min_2dPicHeight = Mathf.Max (0.25f * h, 0.1f);
    }

    public void AdjuestTextSize(){
        if(m_2dEditCamera){
            // scale = orthographicSize / 5, capped at 1. Size 2.5 gives 0.5 and size 10 gives 1,
            // so labels shrink when zoomed in and never grow past 1.
            float scale = Mathf.Min(m_2dEditCamera.orthographicSize/5f, 1);
            if(m_boardSprite){
            Canvas ca = m_boardSprite.GetComponentInChildren<Canvas>();
            for (int i = 0; i < ca.transform.childCount; ++i) {
                RectTransform rectT = ca.transform.GetChild(i).GetComponent<RectTransform>();
                rectT.localScale = new Vector2(scale, scale);
            }
            }
            if(m_distanceSprite){
                Canvas[] cas = m_distanceSprite.GetComponentsInChildren<Canvas>();
                for(int i=0; i < cas.Length; i++){
                    // Each canvas under the distance sprite must have a child named "value".
                    RectTransform rectT = cas[i].transform.FindChild("value").GetComponent<RectTransform>();
                    rectT.localScale = new Vector2(scale, scale);
                }
            }
        }
    }

    /// <summary>
    /// Only children named "width" and "height" get text, formatted with two decimals and "m". For
    /// example, 1.234 becomes "1.23m".
    /// </summary>
    public void AdjuestTextValue(){
        if(m_2dEditCamera && m_boardSprite){
            Canvas ca = m_boardSprite.GetComponentInChildren<Canvas>();
            for(int i=0; i < ca.transform.childCount; ++i){
                GameObject co = ca.transform.GetChild(i).gameObject;
                Text te = co.GetComponentInChildren<Text>();
                if(te){
                    if(co.name == "width"){
                        te.text = string.Format("{0:f2}m", m_2dPicWidth);
                    } else if(co.name == "height") {
                        te.text = string.Format("{0:f2}m", m_2dPicHeight);
                    }
                }
            }
        }
    }

    /// <summary>
    /// localEulerAngles.y is in [0, 360). The width label is flipped through x and y scale of -0.01
    /// for 90 &lt; angle &lt; 270, and the height label for 180 &lt; angle &lt; 360. Otherwise the
    /// scale is 0.01.
    /// </summary>
    public void AdjuestTextOrientation(){
        if(m_2dEditCamera && m_boardSprite){
            Canvas ca = m_boardSprite.GetComponentInChildren<Canvas>();
            for (int i = 0; i < ca.transform.childCount; ++i) {
                GameObject co = ca.transform.GetChild(i).gameObject;
                Text te = co.GetComponentInChildren<Text>();
                if(te) {
                    float angle = this.transform.localEulerAngles.y;
                        if(co.name == "width"){
                           if(angle > 90 && angle < 270){
                                te.rectTransform.localScale = new Vector3(-0.01f , -0.01f , 1);
                            } else {
                                te.rectTransform.localScale = new Vector3(0.01f , 0.01f , 1);
                            } 
                        } else if(co.name == "height") {
                        if(angle > 180 && angle < 360){
                            te.rectTransform.localScale = new Vector3(-0.01f , -0.01f , 1);
                        } else {
                            te.rectTransform.localScale = new Vector3(0.01f , 0.01f , 1);
                        }
                        }
                }
            }
        }
    }

    /// <summary>
    /// Places the distance sprite above the piece's sprite. For each of four rulers it finds where
    /// a ray along world ±X or ±Z leaves the rotated rectangle, then raycasts up to 5 units against
    /// the "Wall" layer. A ruler is hidden when no wall is within 5 units or the wall is closer
    /// than 0.1.
    /// </summary>
    public void AdjuestRule(){
        float minDistance = 0.1f;
        float ruleMaxValue = 5f;
        if (m_2dEditCamera && m_distanceSprite && m_obj2d) {
            m_distanceSprite.transform.position = m_obj2d.transform.position + new Vector3(0f, CreateWorld.worldStoreyHeight + 1.1f, 0f);
            float w = m_2dPicWidth;
            float h = m_2dPicHeight;
            float angle = this.transform.localEulerAngles.y;
            float s_a = Mathf.Sin(angle * Mathf.Deg2Rad);
            float c_a = Mathf.Cos(angle * Mathf.Deg2Rad); 
            for (int i = 0; i < m_distanceSprite.transform.childCount; ++i) {
                Transform t = m_distanceSprite.transform.GetChild (i);
                if (t.name == "Canvas-rightLine" || t.name == "Canvas-leftLine") {
                    // x line  
                    float halfAngle = Mathf.Atan2(h, w)*Mathf.Rad2Deg;
                    float rayorigin = 0;
                    if(angle >= halfAngle && angle <= 180 - halfAngle){
                        rayorigin = (h/2)/s_a;
                    } else if(angle > 180 - halfAngle && angle <= 180 + halfAngle){
                        rayorigin = -(w/2)/c_a;
                    } else if(angle > 180 + halfAngle && angle <= 360 - halfAngle){
                        rayorigin = -(h/2)/s_a;
                    } else {
                        rayorigin = (w/2)/c_a;
                    }
                    Vector3 direction = new Vector3(1, 0, 0);
                    if(t.name == "Canvas-leftLine"){
                        // The left ruler mirrors the right: its origin is on the opposite side and
                        // its ray points toward -X.
                        rayorigin = -rayorigin;
                        direction = new Vector3(-1, 0, 0);
                    }
                    t.GetComponent<RectTransform>().anchoredPosition = new Vector2(rayorigin, 0f);
                    // The ray starts from this object's position offset to the exit point. The
                    // sizeDelta set below stretches the ruler to the hit distance.
                    Ray ray = new Ray(this.transform.position + new Vector3(rayorigin, 0f, 0f), direction);
                    RaycastHit hit;
                    bool isHit = Physics.Raycast(ray, out hit, ruleMaxValue, LayerMask.GetMask("Wall"));
                    if(isHit){
                        float distance = hit.distance;
                        if(distance < minDistance){
                            t.gameObject.SetActive(false);  
                        } else {
                            t.gameObject.SetActive(true);
                            t.GetComponent<RectTransform>().sizeDelta = new Vector2(distance, 1f);
                            t.GetComponentInChildren<Text>().text = string.Format("{0:f2}m", distance);
                        }
                    } else {
                        t.gameObject.SetActive(false);
                    }
                }
                if (t.name == "Canvas-topLine" || t.name == "Canvas-bottomLine") {
                    // z line
                    float halfAngle = Mathf.Atan2(w, h)*Mathf.Rad2Deg;
                    float rayorigin = 0;
                    if(angle >= halfAngle && angle <= 180 - halfAngle){
                        rayorigin = (w/2)/ s_a;
                    } else if(angle > 180 - halfAngle && angle <= 180 + halfAngle){
                        rayorigin = -(h/2)/c_a;
                    } else if(angle > 180 + halfAngle && angle <= 360 - halfAngle){
                        rayorigin = -(w/2)/s_a;
                    } else {
                        rayorigin = (h/2)/c_a;
                    }
                    Vector3 direction = new Vector3(0, 0, 1);
                    if(t.name == "Canvas-bottomLine"){
                        rayorigin = -rayorigin;
                        direction = new Vector3(0, 0, -1);
                    }
                    t.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, rayorigin);
                    Ray ray = new Ray(this.transform.position + new Vector3(0f, 0f, rayorigin), direction);
                    RaycastHit hit;
                    bool isHit = Physics.Raycast(ray, out hit, ruleMaxValue, LayerMask.GetMask("Wall"));
                    if(isHit){
                        float distance = hit.distance;
                        if(distance < minDistance){
                            t.gameObject.SetActive(false);  
                        } else {
                            t.gameObject.SetActive(true);
                            t.GetComponent<RectTransform>().sizeDelta = new Vector2(distance, 1f);
                            t.GetComponentInChildren<Text>().text = string.Format("{0:f2}m", distance);
                        }
                    } else {
                        t.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

	/// <summary>
	/// A touch-up that ends a drag only clears IsDrag and does not change selection. On a
	/// one-finger tap on this sprite, UNSELECT_ALL_FURNITURE is posted before this piece selects
	/// itself. If the piece is already chosen, only the broadcast is posted; this handler does not
	/// change IsChosen.
	/// </summary>
	private void EasyTouch_On_TouchUp(Gesture gesture){
        if (IsDrag) {
            IsDrag = false;
            return;
        }
        if (PopupManager.IsPopupWindowOpen()) {
            return;
        }
        if (m_obj2d == null) {
            return;
        }

		if (gesture.touchCount == 1 && gesture.pickedObject == m_obj2d) {
			if (!IsChosen) {
                NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE, null, this));
                IsChosen = true;
			} else {
                NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE, null, this));
			}
		}
	}

    /// <summary>
    /// isSelect is cleared first, so a drag that picked nothing belonging to this piece is ignored
    /// by On_Drag. Only a chosen piece with its rotation handle attached can start a drag.
    /// </summary>
    private void EasyTouch_On_DragStart (Gesture gesture) {
        isSelect = false;
        if (!IsChosen) {
            return;
        }
        if (m_obj2d == null) {
            return;
        }
        if (m_rotationSprite == null) {
            return;
        }
        if (PopupManager.IsPopupWindowOpen()) {
            return;
        }

        if (gesture.touchCount == 1) {
            if (gesture.pickedObject == m_obj2d) {
                isSelect = true;
                // Sprite centre in screen pixels. The offset is the touch start minus this centre.
                Vector3 p = m_2dEditCamera.WorldToScreenPoint (m_obj2d.transform.position);
                dragStartOffset = gesture.startPosition - new Vector2 (p.x, p.y);
                NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.HIDE_UI_LAYER, null, this));
            } else if (gesture.pickedObject == m_rotationSprite) {
                isSelect = true;
                Vector3 v = m_2dEditCamera.WorldToScreenPoint (m_obj2d.transform.position);
                Vector2 vv = gesture.startPosition - new Vector2 (v.x, v.y);
                // Gets the touch direction with Atan of the slope, special-casing vertical to
                // avoid dividing by zero, then adjusts by quadrant. Touch right (1,0) gives 0°, up
                // (0,1) gives -90°, and left (-1,0) gives 180°.
                float angle = vv.x == 0 ? (vv.y >= 0 ? Mathf.PI / 2 : -Mathf.PI / 2) : Mathf.Atan (vv.y / vv.x);
                if (vv.x < 0) {
                    angle = Mathf.PI - angle;
                } else {
                    angle = -angle;
                }
                angle = angle * Mathf.Rad2Deg;
                float ea = this.transform.localEulerAngles.y;
                // For example, a Y angle of 30 with the touch at -90 gives an offset of 120. If
                // the finger has not moved, On_Drag then computes -90 + 120 = 30, so the piece
                // does not jump.
                dragStartAngleOffset = ea - angle;
                NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.HIDE_UI_LAYER, null, this));
            } else if (gesture.pickedObject.name == "right" || gesture.pickedObject.name == "left"
                        || gesture.pickedObject.name == "top" || gesture.pickedObject.name == "bottom"
                        || gesture.pickedObject.name == "top-right" || gesture.pickedObject.name == "top-left"
                        || gesture.pickedObject.name == "bottom-right" || gesture.pickedObject.name == "bottom-left") {
                isSelect = true;
                Vector3 v = m_2dEditCamera.ScreenToWorldPoint (gesture.startPosition);
                dragStartOffset = new Vector2 (v.x - m_obj2d.transform.position.x, v.z - m_obj2d.transform.position.z);
                NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.HIDE_UI_LAYER, null, this));
            }
        }

        // Records a step when the drag acts on this piece. DragEnd records another when the drag
        // finishes.
        if (isSelect) {
            SaveManager.GetInstance.RecordCanvasStep (this, false, SaveManager.SaveType.Furniture);
        }
    }

    private void EasyTouch_On_Drag(Gesture gesture){
        if (!isSelect) {
            return;
        }
        // Posts the drag notification on every event. It also makes the next TouchUp count as a
        // drag end instead of a tap.
        IsDrag = true;

        if (gesture.touchCount == 1) {
            if (gesture.pickedObject == m_obj2d) {     //move
                CheckNeedMove2DView(gesture.position);
                // Subtracting the start offset keeps the grip point under the finger. The ground
                // raycast converts that point to world x and z, and the current y is kept.
                Vector2 p = gesture.position - dragStartOffset;
                    
                RaycastHit hit;
                Ray ray = m_2dEditCamera.ScreenPointToRay (p);
                bool isHit = Physics.Raycast (ray, out hit, Mathf.Infinity, LayerMask.GetMask ("2DBigGround"));
                if (isHit) {
                    // PositionModify may return the candidate unchanged, a position slid along
                    // walls, or the current position.
                    this.transform.position = PositionModify(new Vector3 (hit.point.x, this.transform.position.y, hit.point.z));
                    AdjuestRule();
                }
            } else if (gesture.pickedObject == m_rotationSprite) {   //rotation
                Vector3 v = m_2dEditCamera.WorldToScreenPoint (m_obj2d.transform.position);
                Vector2 a = gesture.position - new Vector2 (v.x, v.y);
                float angle = a.x == 0 ? (a.y >= 0 ? Mathf.PI / 2 : -Mathf.PI / 2) : Mathf.Atan (a.y / a.x);
                if (a.x < 0) {
                    angle = Mathf.PI - angle;
                } else {
                    angle = -angle;
                }
                // The two loops bring the angle into [-180, 180]. For example, 250 becomes -110.
                angle = angle * Mathf.Rad2Deg + dragStartAngleOffset;
                for (; angle > 180; angle -= 360) {
                }
                for (; angle < -180; angle += 360) {
                }
                // Snaps to multiples of 45 within 5°. For example, 88 becomes 90, 47 becomes 45
                // and 60 is unchanged. Beyond ±175 the angle snaps to ±180.
                if (angle > -5 && angle < 5) {
                    angle = 0;
                } else if (angle > 85 && angle < 95) {
                    angle = 90;
                } else if (angle > -95 && angle < -85) {
                    angle = -90;
                } else if (angle < -175) {
                    angle = -180;
                } else if (angle > 175) {
                    angle = 180;
                } else if (angle > 40 && angle < 50) {
                    angle = 45;
                } else if (angle > 130 && angle < 140) {
                    angle = 135;
                } else if (angle > -140 && angle < -130) {
                    angle = -135;
                } else if (angle > -50 && angle < -40) {
                    angle = -45;
                }
                // The piece's x and z Euler angles are kept; only y changes.
                Vector3 eulerAngle = new Vector3 (this.transform.localEulerAngles.x, angle, this.transform.localEulerAngles.z);
                this.transform.localRotation = Quaternion.Euler (eulerAngle);
                AdjuestTextOrientation();
                AdjuestRule();
            } else {
                CheckNeedMove2DView(gesture.position);
                // Finger position in world space. dis is its horizontal distance from the sprite
                // centre, and the new size is twice dis, so both opposite edges move
                // symmetrically. For example, a finger 1.2 from the centre gives a width of 2.4 if
                // that exceeds the limit.
                Vector3 p = m_2dEditCamera.ScreenToWorldPoint (gesture.position);
                float dis = Mathf.Sqrt (Mathf.Pow ((p - m_obj2d.transform.position).x, 2f) + Mathf.Pow ((p - m_obj2d.transform.position).z, 2f));
                if (gesture.pickedObject.name == "right" || gesture.pickedObject.name == "left") {  //width
                    if (dis * 2f > m_min_2dPicWidth) {
                        m_2dPicWidth = dis * 2f;
                        // The x scale is width divided by the collider's x, keeping the sign so a
                        // mirrored piece stays mirrored. For example, collider x 2 with width 2.4
                        // gives 1.2, or -1.2 if mirrored.
                        float w = m_2dPicWidth / this.GetComponent<BoxCollider> ().size.x;
                        if (this.transform.localScale.x < 0f) {
                            w = -w;
                        }
                        this.transform.localScale = new Vector3(w , this.transform.localScale.y, this.transform.localScale.z);
                        // Re-lays out the handles and labels for the new size.
                        IsChosen = true;
                    } 
                } else if (gesture.pickedObject.name == "top" || gesture.pickedObject.name == "bottom") {  //height
                    if (dis * 2f > m_min_2dPicHeight) {
                        m_2dPicHeight = dis * 2f;
                        float h = m_2dPicHeight / this.GetComponent<BoxCollider> ().size.y;
                        if (this.transform.localScale.y < 0f) {
                            h = -h;
                        }
                        this.transform.localScale = new Vector3(this.transform.localScale.x, h ,this.transform.localScale.z);
                        IsChosen = true;
                    } 
                } else if (gesture.pickedObject.name == "top-right" || gesture.pickedObject.name == "top-left"
                            || gesture.pickedObject.name == "bottom-right" || gesture.pickedObject.name == "bottom-left") {
                    // Splits dis along the current diagonal so the aspect ratio is kept. For w = 2
                    // and h = 1, cos ≈ 0.894 and sin ≈ 0.447. With dis ≈ 2.236, lineH = 2 and
                    // lineV = 1, so the size becomes 4 by 2. If a factor is exactly zero, that
                    // side uses dis itself.
                    float lineH = dis;
                    float lineV = dis;
                    float cosAngle = Mathf.Cos(Mathf.Atan2(m_2dPicHeight , m_2dPicWidth));
                    float sinAngle = Mathf.Sin(Mathf.Atan2(m_2dPicHeight , m_2dPicWidth));
                    if(cosAngle != 0f){
                        lineH = dis * cosAngle;
                    }
                    if(sinAngle != 0f){
                        lineV = dis * sinAngle;
                    }

                    // Each axis updates only if it exceeds its own limit, so one side can change
                    // while the other stays.
                    if (lineH * 2f > m_min_2dPicWidth) {
                        m_2dPicWidth = lineH * 2f;
                    }
                    if (lineV * 2f > m_min_2dPicHeight) {
                        m_2dPicHeight = lineV * 2f;
                    }
                    // Both axes are rescaled from the collider size with their signs kept, as in
                    // the edge cases.
                    float w = m_2dPicWidth / this.GetComponent<BoxCollider> ().size.x;
                    if (this.transform.localScale.x < 0f) {
                        w = -w;
                    }
                    float h = m_2dPicHeight / this.GetComponent<BoxCollider> ().size.y;
                    if (this.transform.localScale.y < 0f) {
                        h = -h;
                    }
                    this.transform.localScale = new Vector3 (w, h, this.transform.localScale.z);
                    IsChosen = true;
                }
            }
        }
    }

    private void EasyTouch_On_DragEnd (Gesture gesture) {
        // Cleared before the checks below, so a drag always ends even when the rest is skipped.
        // Only a drag that acted on this piece records a step.
        bool wasSelect = isSelect;
        isSelect = false;
        NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.SHOW_UI_LAYER, null, this));

        if (!IsChosen || !wasSelect) {
            return;
        }
        if (m_obj2d == null) {
            return;
        }
        if (m_rotationSprite == null) {
            return;
        }
        if (PopupManager.IsPopupWindowOpen()) {
            return;
        }
        SaveManager.GetInstance.RecordCanvasStep (this, false, SaveManager.SaveType.Furniture);
    }


    /// <summary>
    /// Within 100 px of an edge it adds "arrivalScreenEdgeX" and/or "arrivalScreenEdgeY". On a
    /// 1920-wide screen, x = 50 gives "left" and x = 1850 gives "right". Away from all edges it
    /// adds "stopAutoMove" instead. "sta" is set to "true" in every case.
    /// </summary>
    private void CheckNeedMove2DView (Vector2 gesturePosition) {
        int PIXEL_FOR_SCROLL = 100;
        Dictionary<string, string> dic = new Dictionary<string, string> ();
        bool needScroll = false;
        dic.Add ("sta", "true");

        if (gesturePosition.x < PIXEL_FOR_SCROLL) {
            dic.Add ("arrivalScreenEdgeX", "left");
            needScroll = true;
        } else if (gesturePosition.x > Screen.width - PIXEL_FOR_SCROLL) {
            dic.Add ("arrivalScreenEdgeX", "right");
            needScroll = true;
        }

        if (gesturePosition.y < PIXEL_FOR_SCROLL) {
            dic.Add ("arrivalScreenEdgeY", "down");
            needScroll = true;
        } else if (gesturePosition.y > Screen.height - PIXEL_FOR_SCROLL) {
            dic.Add ("arrivalScreenEdgeY", "up");
            needScroll = true;
        }

        if (!needScroll) {
            dic.Add ("stopAutoMove", "true");
        }
        // Uses the same type as IsDrag; only the extra keys set it apart.
        NotifacitionCenter.GetInstance.PostNotification (new NotifyEvent (NotifyType.FURNITURE_IS_DRAG, dic, this));
    }

    /// <summary>
    /// Builds the four corners at the candidate position and scans each child of "floors" as a
    /// polygon from its MeshCollider vertices in x and z. The first floor containing the centre
    /// becomes the room. Any corner inside any floor marks the position illegal. Inside a room, the
    /// candidate stands if all corners are inside the room, otherwise GetModifyPos adjusts it.
    /// Outside every room, an illegal candidate returns the current position.
    /// </summary>
    private Vector3 PositionModify(Vector3 pos){
        string innerRoom = string.Empty;
        bool isFindOperateRoom = false;
        bool isPosLegal = true;
        List<Vector2> closePoints = Get2DPicBoundingBox(pos);
        List<Vector2> innerClosePoints = new List<Vector2>();

        GameObject floorsGameObject = GameObject.Find("floors");
        for (int i = 0; i < floorsGameObject.transform.childCount; ++i) {
            Transform floorT = floorsGameObject.transform.GetChild(i);
            // Each floor child needs a MeshCollider with a shared mesh. Its vertices are taken in
            // mesh order.
            Vector3[] v3 = floorT.GetComponent<MeshCollider>().sharedMesh.vertices;
            Vector2[] v2 = new Vector2[v3.Length];
            for(int j = 0; j < v2.Length; ++j){
                v2[j] = new Vector2(v3[j].x, v3[j].z);
            }
            if(!isFindOperateRoom && CreateWorld.IsPointInPolygon(v2, new Vector2(pos.x, pos.z))){
            // If the name has no '-', IndexOf returns -1 and the whole name is used.
            innerRoom = floorT.name.Substring(floorT.name.IndexOf("-") + 1);
                for(int k = 0; k < v2.Length; ++k){
                    innerClosePoints.Add(v2[k]);
                }
                isFindOperateRoom = true;
            }
            for (int p = 0; p < closePoints.Count; ++p) {
                Vector2 v = closePoints[p];
                if(CreateWorld.IsPointInPolygon(v2, v)){
                    isPosLegal = false;
                }
            }
        }
        roomName = innerRoom;

	    if (innerRoom.Length > 0) {  //adjust position
            // Derives the room outline used for the containment test from the floor's points.
            List<Vector2> innerCloseVertexs = CreateWorld.GetInnerRoomVertexs(innerClosePoints, null);
            if(CreateWorld.IsPolygonBAllInPolygonA(innerCloseVertexs, closePoints)){   //in room
                return pos;
            } else {
                return GetModifyPos(pos, innerCloseVertexs);
            }
		} else {   //out room
            if(!isPosLegal){
                return this.transform.position;
            } else {
                return pos;
            }
		}
	}

    /// <summary>
    /// Corners come from this transform's right and up vectors projected onto x and z, scaled by
    /// half the width and height. They use the current rotation, not any rotation tied to pos. The
    /// order top-right, top-left, bottom-left, bottom-right forms a closed loop.
    /// </summary>
    private List<Vector2> Get2DPicBoundingBox(Vector3 pos){
        List<Vector2> points = new List<Vector2> ();
        //top-right
        Vector2 p1 = new Vector2 (pos.x, pos.z) + new Vector2 (this.transform.right.x, this.transform.right.z) * m_2dPicWidth / 2 + 
            new Vector2 (this.transform.up.x, this.transform.up.z) * m_2dPicHeight / 2;
        //top-left
        Vector2 p2 = new Vector2 (pos.x, pos.z) - new Vector2 (this.transform.right.x, this.transform.right.z) * m_2dPicWidth / 2 + 
            new Vector2 (this.transform.up.x, this.transform.up.z) * m_2dPicHeight / 2;
        //bottom-left
        Vector2 p3 = new Vector2 (pos.x, pos.z) - new Vector2 (this.transform.right.x, this.transform.right.z) * m_2dPicWidth / 2 - 
            new Vector2 (this.transform.up.x, this.transform.up.z) * m_2dPicHeight / 2;
        //bottom-right
        Vector2 p4 = new Vector2 (pos.x, pos.z) + new Vector2 (this.transform.right.x, this.transform.right.z) * m_2dPicWidth / 2 - 
            new Vector2 (this.transform.up.x, this.transform.up.z) * m_2dPicHeight / 2;
        //top-right, top-left, bottom-left, bottom-right
        points.Add(p1);
        points.Add(p2);
        points.Add(p3);
        points.Add(p4);
        return points;
    }

    /// <summary>
    /// Starting from the current position, each wall the candidate crosses contributes the
    /// along-wall part of the move: candidate foot point minus current foot point. The move is kept
    /// only if the result stays inside the room. For a wall from (0,0) to (10,0), current (2,1) and
    /// candidate (5,-0.5), the foot points (5,0) and (2,0) give a move of (3,0,0), so the result is
    /// (5,1). Repeats of a wall add nothing once applied, and no walls leaves the piece in place.
    /// </summary>
    private Vector3 GetModifyPos(Vector3 pos, List<Vector2> innerClosePoints){
        Vector3 targetPos = this.transform.position;
        List<GameObject> walls = GetAdsorptionWalls(pos);
        foreach(GameObject w in walls){
            Vector2 AStart = CreateWorld.GetWallStartPos(w);
            Vector2 AEnd = CreateWorld.GetWallEndPos(w);
            Vector2 vAB = AEnd - AStart;
            Vector2 v1 = new Vector2(pos.x, pos.z) - AStart;
            // Projects the point onto the wall line. The projection is clamped to the wall length
            // only past the far end, not behind the start; the projection below is done the same
            // way.
            Vector2 p1 = vAB * ((v1.x * vAB.x + v1.y * vAB.y) / (vAB.x * vAB.x + vAB.y * vAB.y));
            if(p1.magnitude > vAB.magnitude && (v1.x * vAB.x + v1.y * vAB.y) > 0){
                p1 = vAB;
            }
            Vector2 footPoint = AStart + p1;

            v1 = new Vector2(targetPos.x, targetPos.z) - AStart;
            p1 = vAB * ((v1.x * vAB.x + v1.y * vAB.y) / (vAB.x * vAB.x + vAB.y * vAB.y));
            if(p1.magnitude > vAB.magnitude && (v1.x * vAB.x + v1.y * vAB.y) > 0){
                p1 = vAB;
            }
            Vector2 targetWallFootPoint = AStart + p1;
            // y is zero, so the piece keeps its height.
            Vector3 movePos = new Vector3((footPoint - targetWallFootPoint).x, 0 , (footPoint - targetWallFootPoint).y);
            List<Vector2> closePoints = Get2DPicBoundingBox(targetPos + movePos);
            if(CreateWorld.IsPolygonBAllInPolygonA(innerClosePoints, closePoints)){
                targetPos = targetPos + movePos;
            }
        }
        return targetPos;
    }

    /// <summary>
    /// Tests each of the four outline edges, with wrap-around, against every room polygon. Each
    /// edge contributes at most one wall per room, so the same wall can appear more than once.
    /// </summary>
    private List<GameObject> GetAdsorptionWalls(Vector3 pos){
        List<GameObject> walls = new List<GameObject> ();
        List<Vector2> points = Get2DPicBoundingBox (pos);
        int roomCount = points.Count;
        for (int i = 0; i < roomCount; ++i) {
            Vector2 aPoint = points [i % roomCount];
            Vector2 bPoint = points [(i + 1) % roomCount];
            for (int j = 0; j < CreateWorld.worldRoomAllClosePoints.Count; ++j) {
                List<Vector2> room = CreateWorld.worldRoomAllClosePoints [j];
                GameObject w = IsSegmentIntersectPolygon (aPoint, bPoint, room);
                if (w != null) {
                    walls.Add (w);
                }
            }
        }
        return walls;
    }

    /// <summary>
    /// Treats the polygon as closed through the modulo wrap. It returns the lookup result for the
    /// first side the segment crosses, or null when no side crosses.
    /// </summary>
    private GameObject IsSegmentIntersectPolygon(Vector2 a, Vector2 b, List<Vector2> polygon){
        int polygonCount = polygon.Count;
        for (int i = 0; i < polygonCount; i++) {
            Vector2 p1 = polygon [i % polygonCount];
            Vector2 p2 = polygon [(i + 1) % polygonCount];
            if (CreateWorld.IsSegmentIntersectAnotherSegment (a, b, p1, p2)) {
                return CreateWorld.IsTwoPointsLinked(p1, p2, null);
            }
        }
        return null;
    }
}
