/*
 * Drives a first-person view from touch input and animates a map camera between a corner inset and
 * full screen. Update dispatches on m_modeType. In None it reads touches and feeds four registered
 * virtual axes. An OPEN_MAP_CAMERA notification moves None to Bigger, which grows the map viewport
 * and then switches itself to MapControl. A CLOSE_MAP_CAMERA notification moves MapControl to
 * Smaller, which shrinks the map back and returns to None. The axes are registered in OnEnable and
 * removed in OnDisable, while the observers are registered in Start and removed in OnDestroy
 * through the same listener dictionary.
 */
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.UI;
using System.Collections.Generic;

public class FPSCameraController:MonoBehaviour{
    public enum FPSModeType{
        None,
        Bigger,
        Smaller,
        MapControl
    }
    bool m_isTouch = false;
    FPSModeType m_modeType;
    public Camera mapCamera;
    public GameObject FPSController;
    public Button mapCameraBtn;
    public GameObject joyStick;
    public FPSModeType GetModeType(){
        return m_modeType;
    }
    /// <summary>
    /// Captured in Start; each touch offset is applied to this fixed point rather than accumulated,
    /// and axis values are measured from it.
    /// </summary>
    Vector3 m_StartPos;
    /// <summary>
    /// Divisor used only for the movement axes in UpdateVirtualAxes; the look axes in
    /// UpdateVirtualAxes2 are fed unscaled.
    /// </summary>
    int MovementRange = 1136;
    string horizontalAxisName = "Horizontal";
    string verticalAxisName = "Vertical";
    string mouseXAxisName = "Mouse X";
    string mouseYAxisName = "Mouse Y";
    CrossPlatformInputManager.VirtualAxis m_HorizontalVirtualAxis; 
    CrossPlatformInputManager.VirtualAxis m_VerticalVirtualAxis; 
    CrossPlatformInputManager.VirtualAxis m_MouseXVirtualAxis; 
    CrossPlatformInputManager.VirtualAxis m_MouseYVirtualAxis; 

    void OnEnable()
    {
        // OnEnable runs before Start, so the axes exist before the first Update reads touches.
        CreateVirtualAxes();
        ShowJoyStick();
    }
    void CreateVirtualAxes()
    {
        m_HorizontalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(horizontalAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(m_HorizontalVirtualAxis);
        m_VerticalVirtualAxis = new CrossPlatformInputManager.VirtualAxis(verticalAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(m_VerticalVirtualAxis);
        m_MouseXVirtualAxis = new CrossPlatformInputManager.VirtualAxis(mouseXAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(m_MouseXVirtualAxis);
        m_MouseYVirtualAxis = new CrossPlatformInputManager.VirtualAxis(mouseYAxisName);
        CrossPlatformInputManager.RegisterVirtualAxis(m_MouseYVirtualAxis);
    }
    void OnDisable()
    {
        // remove the joysticks from the cross platform input
        m_HorizontalVirtualAxis.Remove();
        m_VerticalVirtualAxis.Remove();
        m_MouseXVirtualAxis.Remove();
        m_MouseYVirtualAxis.Remove();
        HideJoyStick();
    }

    /// <summary>
    /// Holds the exact delegate instances that were registered, so OnDestroy can pass the same ones
    /// to RemoveObserver.
    /// </summary>
    Dictionary<NotifyType, EventListenerDelegate> listener = new Dictionary<NotifyType, EventListenerDelegate>();
    void Start(){
        m_modeType = FPSModeType.None;
        m_StartPos = this.transform.position;

        listener.Add(NotifyType.OPEN_MAP_CAMERA,OnNotificationOPEN_MAP_CAMERA);
        listener.Add(NotifyType.CLOSE_MAP_CAMERA,OnNotificationCLOSE_MAP_CAMERA);
        foreach (KeyValuePair<NotifyType, EventListenerDelegate> entry in listener)
        {
            NotifacitionCenter.GetInstance.RegisterObserver(entry.Key, entry.Value);
        }
    }

    void OnDestroy()
    {
        foreach (KeyValuePair<NotifyType, EventListenerDelegate> entry in listener)
        {
            NotifacitionCenter.GetInstance.RemoveObserver(entry.Key,entry.Value);
        }
    }

    void OnNotificationOPEN_MAP_CAMERA(NotifyEvent e)
    {
        Dictionary<string, string> message = e.Params;
        // Only the idle state opens the map; an open that arrives while the map is growing or
        // already full screen is ignored.
        if (m_modeType == FPSModeType.None)
        {
            m_modeType = FPSModeType.Bigger;
            HideJoyStick();
        }
    }

    void OnNotificationCLOSE_MAP_CAMERA(NotifyEvent e)
    {
        Dictionary<string, string> message = e.Params;
        // Closing applies only once the map has reached full-screen control; a close that arrives
        // during the Bigger animation is dropped.
        if (m_modeType == FPSModeType.MapControl)
        {
            m_modeType = FPSModeType.Smaller;
        }
    }

    // Update is called once per frame
    void Update(){
        switch(m_modeType){
            case FPSModeType.None:{
                    ControllMethod2();
            }break;
            case FPSModeType.Bigger:{
                    MapCameraBecameBig();
                    // HIDE_UI_LAYER is posted on every frame while the map is growing and again on
                    // every frame in MapControl.
                    NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER, null, this));
            }break;
            case FPSModeType.Smaller:{
                    MapCameraBecameSmall();
            }break;
            case FPSModeType.MapControl:{
                    MapControlMethod();
                    NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER, null, this));
            }break;
            default:{

            }break;
        }
    }

    void MapCameraBecameBig(){
        if(mapCamera){
            // Each frame moves the rect halfway to full screen, so a width of 0.25 goes to 0.625,
            // then 0.8125, and so on. It first reaches 0.99 on the seventh frame, when it is
            // snapped to exactly 0,0,1,1; the pace depends on frame count, not elapsed time.
            float x = Mathf.Lerp(mapCamera.rect.x, 0, 0.5f);
            float y = Mathf.Lerp(mapCamera.rect.y, 0, 0.5f);
            float w = Mathf.Lerp(mapCamera.rect.width, 1, 0.5f);
            float h = Mathf.Lerp(mapCamera.rect.height, 1, 0.5f);
            mapCamera.rect = new Rect(x, y, w, h);
            if(mapCamera.rect.width >= 0.99f){
                mapCamera.rect = new Rect(0, 0, 1, 1);
                if(mapCameraBtn){
                    // Stops the map button from receiving UI raycasts while the map covers the
                    // screen.
                    mapCameraBtn.GetComponent<Image>().raycastTarget = false;
                }
                m_modeType = FPSModeType.MapControl;
            }
        }
    }

    void MapCameraBecameSmall(){
        if(mapCamera){
            // Uses the same halving toward the inset rect 0.03,0.7,0.25,0.25; from full width, the
            // width first reaches 0.26 or less on the seventh frame and is then snapped.
            float x = Mathf.Lerp(mapCamera.rect.x, 0.03f, 0.5f);
            float y = Mathf.Lerp(mapCamera.rect.y, 0.7f, 0.5f);
            float w = Mathf.Lerp(mapCamera.rect.width, 0.25f, 0.5f);
            float h = Mathf.Lerp(mapCamera.rect.height, 0.25f, 0.5f);
            mapCamera.rect = new Rect(x, y, w, h);
            if(mapCamera.rect.width <= 0.26f){
                mapCamera.rect = new Rect(0.03f, 0.7f, 0.25f, 0.25f);
                if(FPSController){
                    // Leaving map control turns off the drag component that MapControlMethod
                    // enabled, then restores the button raycast, the joystick and the UI layer
                    // before returning to None.
                    DragSmallPerson dsp = FPSController.GetComponent<DragSmallPerson>();
                    if(dsp != null){
                        dsp.enabled = false;
                    }
                }
                if(mapCameraBtn){
                    mapCameraBtn.GetComponent<Image>().raycastTarget = true;
                }
                ShowJoyStick();
                NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.SHOW_UI_LAYER, null, this));
                m_modeType = FPSModeType.None;
            }
        }
    }

    void MapControlMethod(){
        // Runs every frame in MapControl: it adds DragSmallPerson on first use and re-applies
        // enabled, height and target camera each time.
        if(mapCamera && FPSController){
            DragSmallPerson dsp = FPSController.GetComponent<DragSmallPerson>();
            if(dsp == null){
                dsp = FPSController.AddComponent<DragSmallPerson>();
            }
            dsp.enabled = true;
            dsp.height = 1.31f;
            dsp.SetTargetCamera(mapCamera);
        }
    }

    void ShowJoyStick(){
        if(joyStick){
            joyStick.GetComponent<Image>().enabled = true;
        }
        if(FPSController){
            // SetNoBodyMove false lets the first-person controller move again; HideJoyStick sets
            // it true while the map is open.
            FPSController.GetComponent<FirstPersonController>().SetNoBodyMove = false;
        }
    }
    void HideJoyStick(){
        if(joyStick){
            joyStick.GetComponent<Image>().enabled = false;
        }
        if(FPSController){
            FPSController.GetComponent<FirstPersonController>().SetNoBodyMove = true;
        }
    }
    void UpdateVirtualAxes(Vector3 value)
    {
        // For example, a value 113.6 right of the start gives delta.x -113.6, which scales to
        // -0.1, so the horizontal axis receives 0.1. The y part is negated first, so an upward
        // offset yields a positive vertical value.
        var delta = m_StartPos - value;
        delta.y = -delta.y;
        delta /= MovementRange;
        m_HorizontalVirtualAxis.Update(-delta.x);
        m_VerticalVirtualAxis.Update(delta.y);
    }
    void UpdateVirtualAxes2(Vector3 value)
    {
        var delta = m_StartPos - value;
        delta.y = -delta.y;
        m_MouseXVirtualAxis.Update(-delta.x);
        m_MouseYVirtualAxis.Update(delta.y);
    }

    void ControllMethod2()
    {
        // While a popup window is open, no touch handling happens, including the reset below.
        if (PopupManager.IsPopupWindowOpen())
        {
            return;
        }
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)//Move
            {
                // A move that starts over UI is ignored entirely for this frame.
                if (PopupManager.IsTouchUI(Input.GetTouch(0).position)){
                    return;
                }
                if (Input.touchCount == 1)
                {
                    float speed = 0.8f;
                    var vec = Input.GetTouch(0).deltaPosition;
                    // One finger looks around. A deltaPosition of (10,0) at deltaTime 0.02 gives x
                    // 0.16, so the transform sits at start.x - 0.16 and Mouse X receives -0.16.
                    // The touch's y delta drives the transform's y.
                    float x = vec.x * Time.deltaTime * speed;
                    float z = vec.y * Time.deltaTime * speed;
                    Vector3 vec_result = new Vector3();
                    vec_result.x = -x;
                    vec_result.y = -z;
                    this.transform.position = new Vector3(m_StartPos.x + vec_result.x, m_StartPos.y + vec_result.y, m_StartPos.z + vec_result.z);
                    UpdateVirtualAxes2(this.transform.position);
                    NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER, null, this));
                }
                else if (Input.touchCount == 2)
                {
                    float speed = 0.1f;
                    Vector3[] newTouchPosition = new Vector3[2];
                    newTouchPosition[0] = Input.GetTouch(0).deltaPosition;
                    newTouchPosition[1] = Input.GetTouch(1).deltaPosition;
                    float delta = (newTouchPosition[0] - newTouchPosition[1]).magnitude;
                    // Two fingers move the body only when their per-frame deltas differ by under
                    // 20 pixels, meaning both drag the same way; deltas (10,0) and (-10,0) differ
                    // by exactly 20 and are ignored. The first finger's delta, scaled by 0.1, goes
                    // through the MovementRange-scaled movement axes.
                    var distance = (newTouchPosition[0] - newTouchPosition[1]).magnitude;
                    if(distance < 20.0f){
                        float x = newTouchPosition[0].x * Time.deltaTime * speed;
                        float z = newTouchPosition[0].y * Time.deltaTime * speed;
                        Vector3 vec_result = new Vector3();
                        vec_result.x = -x;
                        vec_result.y = -z;
                        this.transform.position = new Vector3(m_StartPos.x + vec_result.x, m_StartPos.y + vec_result.y, m_StartPos.z + vec_result.z);
                        UpdateVirtualAxes(this.transform.position);
                        NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.HIDE_UI_LAYER, null, this));
                    }
                }
            }
        }
        if (Input.touchCount > 0)
        {
            // Once the first touch ends or stops moving, the transform returns to the start and
            // all four axes are zeroed, because the offset from m_StartPos is then zero; the UI
            // layer is shown again.
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Stationary)
            {
                this.transform.position = m_StartPos;
                UpdateVirtualAxes(m_StartPos);
                UpdateVirtualAxes2(m_StartPos);
                NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.SHOW_UI_LAYER, null, this));
            }
        }
    }

}
