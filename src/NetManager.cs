/*
 * Sends HTTP requests through BestHTTP and filters server replies before they reach callers.
 * SendHttpRequest builds a GET or POST with auth headers and either form fields or a raw JSON
 * body. Its completion handler passes the request and response to the caller only when
 * CheckResponseError finds no problem, and otherwise the caller is not called. Object2Bytes is a
 * separate helper that copies a structure's memory layout into a byte array.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using LitJson;
using System.Text;

public class NetManager : UnityEngine.MonoBehaviour 
{
	/// <summary>
	/// Prepended to urls that start with a slash; its stored cookies are also forwarded with each
	/// request.
	/// </summary>
	public static string hostName = "http://api.homeplanner.example";

	/// <summary>
	/// Passed to the caller's callback so it can read both the sent request and the received
	/// response.
	/// </summary>
	public struct HttpData
	{
		public HTTPRequest req;
		public HTTPResponse resp;
	}
	
    public static byte[] Object2Bytes(object obj)
    {
		// The array is sized by Marshal.SizeOf, so obj must have a marshalable layout; the array
		// is pinned only while StructureToPtr copies into it.
		byte[] datas = new byte[System.Runtime.InteropServices.Marshal.SizeOf(obj)];

		System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(datas, System.Runtime.InteropServices.GCHandleType.Pinned);
		IntPtr buffer = handle.AddrOfPinnedObject();
		//将obj结构体拷贝到分配好的内存空间
		System.Runtime.InteropServices.Marshal.StructureToPtr(obj, buffer, false);
		handle.Free();
		//返回byte数组
		return datas;
    }

	public static void SendHttpRequest(string url, Dictionary<string, object> postData, Action<HttpData> action){
        if (url.StartsWith("/"))
        {
            url = hostName + url;
        }
		// The presence of postData alone picks the method: null means GET, and any dictionary,
		// even an empty one, means POST.
		HTTPMethods method = HTTPMethods.Get;
		if(postData != null){
			method = HTTPMethods.Post;
		}
		HTTPRequest request = new HTTPRequest (new Uri(url), method, (req, resp)=>{
			// A true result means the failure was already handled, so the caller's action is
			// skipped.
			bool b = CheckResponseError(resp);
			if(b){
				return;
			}
			HttpData data;
			data.req = req;
			data.resp = resp;
			action(data);
		});
		// Only the first cookie stored for the host is forwarded, under a set-cookie header.
		if(BestHTTP.Cookies.CookieJar.Get(new Uri(hostName)).Count > 0)
			request.AddHeader("set-cookie", BestHTTP.Cookies.CookieJar.Get(new Uri(hostName))[0].ToString());
		request.AddHeader("User-Token", SelfPlayerPrefs.GetInstance.GetString("token"));
		request.AddHeader("User-Id", SelfPlayerPrefs.GetInstance.GetString("userId"));
		if (postData != null) {
			foreach (var item in postData) {
				// The reserved key rawData_json sends its string value as the UTF-8 request body.
				// All other entries become form fields, with non-strings converted through
				// ToString.
				if (item.Key == "rawData_json") {
					request.RawData = Encoding.UTF8.GetBytes(item.Value as string);
				} else {
					if (item.Value is string) {
						request.AddField(item.Key, item.Value as string);
					} else
						request.AddField(item.Key, item.Value.ToString());
				}
			}
		}

		request.Send();
	}
    /// <summary>
    /// Returns false only when the body is a brace-wrapped JSON object whose code is 0 or 10000.
    /// Every other path returns true, and all of them except a missing code field also queue a
    /// warning.
    /// </summary>
    public static bool CheckResponseError(BestHTTP.HTTPResponse resp)
    {
        if(resp == null)
        {
            WarningManager.errors.Add(new WarningModel("返回数据为空包"));
            return true;
        }
        string resultdata = resp.DataAsText;
        UnityEngine.Debug.Log("raw response callback:" + resultdata);
        if (resultdata.StartsWith("{") && resultdata.EndsWith("}"))
        {
            JsonData obj = JsonMapper.ToObject(resultdata);
            if(obj != null)
            {
                JsonData tmp = obj["code"];
                if(tmp != null)
                {
                    //code = 0是老版的代码,以后使用code = 10000
                    int code = tmp.ValueAsInt();
                    // The code is read again from its string form, and the check passes only if
                    // that still gives 0 or 10000.
                    if (code == 0 || code == 10000)
                    {
                        int.TryParse(tmp.ValueAsString(), out code);
                        if (code == 0 || code == 10000)
                        {
                            return false;
                        }
                    }
                    
                    // Known codes get a fixed message and unknown ones a generic message
                    // containing the number; in both cases a msg field in the reply takes
                    // precedence.
                    string errStr = string.Format("错误码:{0}", code);
                    if (code == 10001)
                    {
                        errStr = "API参数不全";
                    }
                    else if (code == 10002)
                    {
                        errStr = "验证错误";
                    }
                    else if (code == 10003)
                    {
                        errStr = "公共参数不全";
                    }
                    else if (code == 10004)
                    {
                        errStr = "token无效";
                    }
                    else if (code == 10005)
                    {
                        errStr = "未登陆";
                    }
                    else if (code == 10009)
                    {
                        errStr = "未知错误";
                    }
                    else if (code == 10010)
                    {
                        errStr = "用户不存在";
                    }
                    else if (code == 10015)
                    {
                        errStr = "发送验证码异常,请稍后再试";
                    }
                    else if (code == 10016)
                    {
                        errStr = "发送验证码过于频繁,请1分钟后再试";
                    }
                    else if (code == 10017)
                    {
                        errStr = "今天发送验证码次数已达10次, 无法继续发送";
                    }
                    else if (code == 10018)
                    {
                        errStr = "验证码错误或已过期";
                    }
                    else if (code == 11000)
                    {
                        errStr = "设计方案不存在";
                    }
                    else if (code == 11001)
                    {
                        errStr = "设计方案不无权限操作";
                    }
                    else if (code == 11002)
                    {
                        errStr = "当前未完成预览任务超过限制";
                    }
                    else if (code == 11003)
                    {
                        errStr = "没有有效的全景图";
                    }
                    if(obj["msg"] != null)
                    {
                        errStr = obj["msg"].ValueAsString();
                    }
                    WarningManager.errors.Add(new WarningModel(errStr));
                }
            }
            else
            {
                WarningManager.errors.Add(new WarningModel("json数据有错"));
            }
        }
        else
        {
            WarningManager.errors.Add(new WarningModel("获取数据失败"));
        }
        return true;
    }
}
