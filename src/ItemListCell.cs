/*
 * Fills up to four slots from a list of item numbers. For each item, the slot shows the name from
 * ItemManager, loads a preview image from its URL in a coroutine, and opens ItemDetailWindow for
 * that item when clicked. Slots with no item are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

//物品列表的一行：子节点Item0~Item3各显示一个物品的名字(Text)和预览图(Image)
public class ItemListCell : MonoBehaviour
{
	public void RefreshItems(List<string> itemNos)
	{
		for (int i = 0; i < 4; i++)
		{
			GameObject slot = transform.Find("Item" + i).gameObject;
			// Any entries past the fourth are ignored.
			slot.SetActive(i < itemNos.Count);
			if (i < itemNos.Count)
			{
				string itemNo = itemNos[i];
				ItemManager.ItemDetailData item = ItemManager.GetInstance.GetItem(itemNo).Value;
				slot.transform.Find("Text").GetComponent<Text>().text = item.name;
				StartCoroutine(LoadPreview(slot.transform.Find("Image").GetComponent<Image>(), item.preview_url));
				// The item number is captured per slot. Each refresh replaces the slot's single
				// click callback.
				EventTriggerListener.Get(slot).onClick = (GameObject go) => PopupManager.ShowWindow("ItemDetailWindow", itemNo, "true");
			}
		}
	}

	IEnumerator LoadPreview(Image image, string url)
	{
		WWW www = new WWW(url);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			// The 1×1 texture is only a starting size, because LoadImage replaces it with the
			// image's own size.
			Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB4444, false);
			texture.LoadImage(www.bytes);
			image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
	}
}
