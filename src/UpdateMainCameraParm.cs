/*
 * Each frame shows the main camera's X rotation, rounded to whole degrees, in this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主相机角度文本刷新
/// </summary>
public class UpdateMainCameraParm : MonoBehaviour
{

    void Update()
    {
        Text txt = GetComponent<Text>();
        // eulerAngles reports 0–360, so a slight upward tilt shows as about 350° rather than a
        // negative value.
        txt.text = string.Format("{0:D}°",Mathf.RoundToInt(Camera.main.transform.rotation.eulerAngles.x));
    }
}
