/*
 * Shows one item's details in a popup. The item data comes from ItemManager's cache, or else from
 * an HTTP request whose record is stored before the view is filled. The preview image is read from
 * a copy under persistentDataPath/Preview when one exists. Otherwise it is downloaded by a
 * coroutine, saved there, and passed to the same sprite-building callback. The apply button posts
 * an add-to-scene notification carrying the stored item number, then closes the window through
 * PopupManager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;
using LitJson;
using System;

public class ItemDetailWindow : MonoBehaviour
{

	public Button btn_close;
	public Button btn_cover;
	public Button btn_apply;

	public Image img;
	public Text text_name;
	public Text text_productName;
	public Text text_size;

	/// <summary>
	/// Number of the item currently shown; the HTTP callback compares against it, and OnItemApply
	/// sends it.
	/// </summary>
	string m_itemNo = string.Empty;

	/// <summary>
	/// arg[0] is the required item number. The apply button appears only when arg[1] is exactly
	/// "true" and the item's inner_type is 1; "True" or a missing second argument keeps it hidden.
	/// </summary>
	public void active(params string[] arg)
	{
		string itemNo = arg[0];
		m_itemNo = itemNo;
		string showBtnApply = string.Empty;
		if (arg.Length > 1)
		{
			showBtnApply = arg[1];
		}
		// Resetting first keeps the previous item's button and image from showing while new data
		// loads.
		btn_apply.gameObject.SetActive(false);
		img.sprite = null;
		this.gameObject.SetActive(true);

		var data = ItemManager.GetInstance.GetItem(itemNo);
		if (data != null)
		{
			ItemManager.ItemDetailData item = (ItemManager.ItemDetailData)data;
			LoadData(item);

			if (showBtnApply == "true" && item.inner_type == 1)
			{
				btn_apply.gameObject.SetActive(true);
			}

		}
		else
		{
			NetManager.SendHttpRequest("http://deco-service.example/deco/item/detail/?no=" + itemNo, null, (NetManager.HttpData httpData) =>
			{
				JsonData result = JsonMapper.ToObject(httpData.resp.DataAsText);

				JsonData mydata = result["data"];
				if (mydata != null)
				{
					JsonData record = mydata["record"];
					string no = record["no"].ValueAsString();
					string assetNo = record["asset_no"].ValueAsString();
					// Maps the item number to its asset number in preferences before the record is
					// cached.
					SelfPlayerPrefs.GetInstance.SetString(no, assetNo);
					ItemManager.GetInstance.RecordItem(record);

					// The item is read back by the requested number, so nothing is shown if the
					// returned record was stored under another number, or if the window has since
					// been opened for another item.
					if (itemNo == m_itemNo && ItemManager.GetInstance.GetItem(itemNo) != null)
					{
						ItemManager.ItemDetailData item = (ItemManager.ItemDetailData)ItemManager.GetInstance.GetItem(itemNo);
						LoadData(item);

						if (showBtnApply == "true" && item.inner_type == 1)
						{
							btn_apply.gameObject.SetActive(true);
						}
					}

				}
			});
		}

	}



	void LoadData(ItemManager.ItemDetailData item)
	{
		text_name.text = string.Format("名称：{0}", item.name);
		text_productName.text = string.Format("品牌：");
		// F0 rounds to whole centimetres, so a length of 120.6 shows as 121.
		text_size.text = string.Format("尺寸：长{0:F0}cm 宽{1:F0}cm 高{2:F0}cm", item.length, item.width, item.height);


		// The callback may run at once for a local file, or later from the download coroutine.
		LoadFileToDo(item.preview_url, (byte[] bytes) =>
		{
			// LoadImage replaces the 1x1 size with the image's own dimensions.
			Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB4444, false);
			texture.LoadImage(bytes);
			texture.Compress(false);
			img.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		});
	}

	void close()
	{
		PopupManager.CloseWindow("ItemDetailWindow");
	}



	public void Close()
	{
		this.gameObject.SetActive(false);
		Resources.UnloadUnusedAssets();
	}

	void Start()
	{
		// The close and cover buttons both close the window.
		EventTriggerListener.Get(this.btn_close.gameObject).onClick = OnClose;
		EventTriggerListener.Get(this.btn_cover.gameObject).onClick = OnClose;
		EventTriggerListener.Get(this.btn_apply.gameObject).onClick = OnItemApply;
	}

	void OnClose(GameObject go)
	{
		close();
	}

	void OnItemApply(GameObject go)
	{
		Debug.Log("物品应用到场景中");
		Dictionary<string, string> parm = new Dictionary<string, string>();
		parm.Add("itemNo", this.m_itemNo);
		NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.ADD_FURNITURE_TO_SCENE,parm,this));
		close();
	}



	void LoadFileToDo(string url, Action<byte[]> action)
	{
		string match = "/deco/";
		// Text after the first "/deco/" becomes the path under Preview, so ".../deco/a/b.png" maps
		// to Preview/a/b.png.
		string name = url.Substring(url.IndexOf(match) + match.Length);
		bool isExist = true;
		string path = Application.persistentDataPath + "/Preview/" + name;
		// Falls back to the remote URL when the local path resolves outside Preview or is absent.
		if (!IsInsidePreview(path) || !File.Exists(path))
		{
			isExist = false;
			path = url;
		}
		if (isExist)
		{
			FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
			byte[] bytes = new byte[fs.Length];
			fs.Read(bytes, 0, (int)fs.Length);
			action(bytes);
			fs.Close();
			fs.Dispose();
			fs = null;
			bytes = null;
		}
		else
		{
			StartCoroutine(LoadSelfFileToDo(path, match, action));
		}
	}

	IEnumerator LoadSelfFileToDo(string url, string matchWords, Action<byte[]> action)
	{
		WWW www = new WWW(url);
		yield return www;
		// On a download error the callback is not run, so the image stays empty.
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("资源下载出错！");
		}
		else if (www.isDone)
		{
			//下载完成之后保存到本地

			string resUrl = url.Substring(url.IndexOf(matchWords) + matchWords.Length);
			string destPath = Application.persistentDataPath + "/Preview/" + resUrl;
			// Only paths inside Preview are saved, and an existing file is not overwritten; the
			// bytes reach the callback either way.
			if (IsInsidePreview(destPath))
			{
				string dirPath = destPath.Substring(0, destPath.LastIndexOf("/"));
				if (!Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}
				if (!File.Exists(destPath))
				{
					Stream stream = File.Create(destPath);
					stream.Write(www.bytes, 0, www.bytes.Length);
					stream.Close();
					stream.Dispose();

				}
			}
			action(www.bytes);
		}
	}

	/// <summary>
	/// Compares fully resolved paths by ordinal prefix, and returns false if resolving either path
	/// throws.
	/// </summary>
	private static bool IsInsidePreview(string path)
	{
		try
		{
			string baseDir = Path.GetFullPath(Application.persistentDataPath + "/Preview/");
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(baseDir, StringComparison.Ordinal);
		}
		catch (Exception)
		{
			return false;
		}
	}


}
