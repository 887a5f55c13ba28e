using UnityEngine;

/// <summary>
/// SharedPreference 工具类 用到的cs文件：SelfPlayerPrefs.cs  U3dActivity.java
/// </summary>
public class SelfPlayerPrefs
{

    private SelfPlayerPrefs() { }

    private static SelfPlayerPrefs instance;


   

    /// <summary>
    /// SharedPreference 工具类 对 SharedPreferences单例类
    /// </summary>
    /// <returns></returns>
    public static SelfPlayerPrefs GetInstance
    {
        get
        {
            // Lazy singleton with no locking; the setter ignores its value.
            if (instance == null)
            {
                instance = new SelfPlayerPrefs();
            }
            return instance;
        }
        set
        {

        }
    }

    /// <summary>
    /// 保存字符串
    /// </summary>
    /// <param name="key">键</param>
    /// <param name="value">值</param>
    public void SetString(string key, string value)
    {
        // Each call creates a new Java class proxy and works only on Android with that activity
        // class present.
        using AndroidJavaClass cs = new AndroidJavaClass("com.cytevio.cy.jz.u3d.U3dActivity");
        cs.CallStatic("setStringForKey", key, value);
    }

    /// <summary>
    /// 获取字符串
    /// </summary>
    /// <param name="key">字符串 键 </param>
    /// <returns>字符串值</returns>
    public string GetString(string key)
    {
        using AndroidJavaClass cs = new AndroidJavaClass("com.cytevio.cy.jz.u3d.U3dActivity");
        // The result comes straight from the Java side; callers compare it to string.Empty to
        // detect a missing key.
        return cs.CallStatic<string>("getStringForKey", key);
    }

    /// <summary>
    /// 保存整数
    /// </summary>
    /// <param name="key">键</param>
    /// <param name="value">整数值</param>
    public void SetInt(string key, int value)
    {
        using AndroidJavaClass cs = new AndroidJavaClass("com.cytevio.cy.jz.u3d.U3dActivity");
        cs.CallStatic("setIntForKey", key, value);
    }

    /// <summary>
    /// 获取整数值
    /// </summary>
    /// <param name="key">键</param>
    /// <returns>返回整数值</returns>
    public int GetInt(string key)
    {
        using AndroidJavaClass cs = new AndroidJavaClass("com.cytevio.cy.jz.u3d.U3dActivity");
        return cs.CallStatic<int>("getIntForKey", key);
    }

}
