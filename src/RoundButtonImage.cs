using UnityEngine;
using UnityEngine.UI;

public class RoundButtonImage : MonoBehaviour
{
    /// <summary>
    /// 圆角图片
    /// </summary>
    public float radius;
    Material m_material;
    void Awake()
    {
        Image img = this.GetComponent<Image>();
        // Each button gets its own material, destroyed with the button. Size, color and radius are
        // copied once here, so later changes never reach the shader.
        img.material = m_material = new Material(Shader.Find("Custom/RoundButtonShader"));
        img.material.SetColor("_Color", img.color);
        img.material.SetFloat("_RealSizeX", this.GetComponent<RectTransform>().sizeDelta.x);
        img.material.SetFloat("_RealSizeY", this.GetComponent<RectTransform>().sizeDelta.y);
        img.material.SetFloat("_RADIUSBUCE", radius);
    }
    void OnDestroy()
    {
        Destroy(m_material);
    }
}
