/*
 * Drives a slide-in item browser in which a category tree, fetched once over HTTP, feeds three
 * category tables, and the selection in those tables decides which pages of items the fourth table
 * shows. active() resets the selection and then takes one of two paths: it refreshes the tables
 * directly, or it first asks the server which category a given item belongs to. Both paths lead to
 * RefreshCategoryTableView once the tree is known, which rebuilds the three category tables from a
 * sorted copy of m_root and calls VisitItemTableView for the deepest selected id.
 * VisitItemTableView requests a page of items, records each one with ItemManager and the player
 * prefs, and passes their numbers to RefreshItemTableView, which packs them four to a row. Start
 * installs the cell render, click and paging delegates, which write the three selection fields and
 * call back into RefreshCategoryTableView; it also registers a scene notification that OnDestroy
 * removes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;

public class ItemListWindow : MonoBehaviour
{
    /// <summary>
    /// One node of the category tree, built by RecordCategoryDic from a server record. Because it
    /// is a struct, reading it from a list or from m_root yields a copy, so edits such as the name
    /// override in RefreshCategoryTableView stay on that copy. Only children is a list reference
    /// that copies share.
    /// </summary>
    private struct CategoryFormat
    {
        public int category_id;
        public string name;
        public string alias_name;
        public int depth;
        public int order_id;
        /// <summary>
        /// Never null for nodes built in this file; leaves get an empty list.
        /// </summary>
        public List<CategoryFormat> children;
    }
    public Button btn_close;
    public Button btn_hideCategory;
    public Button btn_search;
    public InputField input_search;
    public UITableView tableView_category1;
    public UITableView tableView_category2;
    public UITableView tableView_category3;
    public UITableView tableView_item;
    /// <summary>
    /// Root of the category tree. It is null until the first tree request in active() succeeds. It
    /// keeps the server's order, because RefreshCategoryTableView sorts a fresh copy on every call.
    /// </summary>
    private CategoryFormat? m_root;
    /// <summary>
    /// Selected id per level, where -1 means none. Level 1 also takes the special ids -2
    /// (favorites), -3 (own models) and -4 (search). Placeholder cells use ids of -100 and below,
    /// which every click handler ignores.
    /// </summary>
    private int m_nowSelect_category1 = -1;
    private int m_nowSelect_category2 = -1;
    private int m_nowSelect_category3 = -1;
    /// <summary>
    /// Item number and UUID passed to active(). The number drives the jump to the item's category.
    /// The UUID is handed on when an item is added to the scene while this window is open.
    /// </summary>
    private string m_nowSelect_itemNo = string.Empty;
    private string m_nowSelect_itemUUID = string.Empty;
    /// <summary>
    /// Filled in Start and walked again in OnDestroy, so the same key and delegate pairs are
    /// registered and removed.
    /// </summary>
    private Dictionary<NotifyType, EventListenerDelegate> listener = new Dictionary<NotifyType, EventListenerDelegate>();
    /// <summary>
    /// Last tween started for each panel image, so a new slide can decide whether to skip or kill
    /// the running one.
    /// </summary>
    private Dictionary<Image, Tweener> m_tweener_dic = new Dictionary<Image, Tweener>();
    #region UIImage platform
    /// <summary>
    /// Slides an image's anchored position to endPos, scaling the time by how much of the
    /// startPos-to-endPos distance is left, so a panel already halfway there takes half the time.
    /// Every caller in this file passes the id "immidiatly", so each call kills the image's running
    /// tween before starting a new one.
    /// </summary>
    private void UIImageMoveTo(string id, Image image, Vector2 startPos, Vector2 endPos, float time)
    {
        RectTransform rectTrans = image.rectTransform;

        if (rectTrans.anchoredPosition == endPos)
        {
            return; // 已经到达指定位置,忽略相同的指令
        }

        // A running tween with the same id is left alone, unless the id is "immidiatly". One with
        // the id "immidiatly" is killed so the new slide starts from where the image is now.
        // Tweens with any other id are not killed and keep running next to the new one.
        if (m_tweener_dic.ContainsKey(image) && m_tweener_dic[image].IsActive())
        {
            if ((string)m_tweener_dic[image].id == id && id != "immidiatly")
            {
                return; // 正在同一个tween中,忽略tween指令
            }
            else
            {
                if ((string)m_tweener_dic[image].id == "immidiatly")
                {
                    m_tweener_dic[image].Kill(); // 如果id=="immidiatly",则说明该次tween需要打断当前tween动画立即完成
                }
            }
        }

        // Example: start x=1136 and end x=923.5 give a full distance of 212.5. With the image at
        // x=1030, 106.5 is left, so the scale is about 0.501 and a time of 0.5 becomes about 0.25
        // s.
        float speedScale = (rectTrans.anchoredPosition - endPos).magnitude / (startPos - endPos).magnitude;

        // The tween starts from the image's current position, not from startPos; startPos only
        // sets the time scale.
        Tweener temp = DOTween.To(() =>
        {
            return rectTrans.anchoredPosition;
        }, (v) =>
        {
            rectTrans.anchoredPosition = v;
        }, endPos, time * speedScale).SetId(id);

        // Only the newest tween is stored per image; an older one that was not killed keeps
        // running but is no longer tracked.
        if (!m_tweener_dic.ContainsKey(image))
        {
            m_tweener_dic.Add(image, temp);
        }
        else
        {
            m_tweener_dic[image] = temp;
        }
    }
    #endregion
    /// <summary>
    /// Opens the window. arg[0] optionally names an item whose category should be preselected, and
    /// arg[1] its UUID; missing entries leave both empty. All three selections go back to -1, so
    /// the tree root becomes the level-1 choice.
    /// </summary>
    public void active(params string[] arg)
    {
        // 初始化
        m_nowSelect_itemNo = string.Empty;
        m_nowSelect_itemUUID = string.Empty;
        if (arg.Length > 0)
        {
            m_nowSelect_itemNo = arg[0];
        }
        if (arg.Length > 1)
        {
            m_nowSelect_itemUUID = arg[1];
        }
        m_nowSelect_category1 = -1;
        m_nowSelect_category2 = -1;
        m_nowSelect_category3 = -1;
        // The hide button stays hidden until a refresh finds real level-2 or level-3 entries.
        btn_hideCategory.gameObject.SetActive(false);
        // The tree is fetched only once, and later openings reuse m_root. If the response lacks
        // data or record, m_root stays null and no table is filled.
        if (!m_root.HasValue)
        {
            NetManager.SendHttpRequest("http://api.furnish.example/deco/category/tree/?id=1", null, (NetManager.HttpData httpData) =>
            {
                JsonData tempJsonData = JsonMapper.ToObject(httpData.resp.DataAsText);
                {
                    JsonData dataJsonData = tempJsonData["data"];
                    if (dataJsonData != null)
                    {
                        JsonData recordJsonData = dataJsonData["record"];
                        if (recordJsonData != null)
                        {
                            m_root = RecordCategoryDic(recordJsonData);
                            // Level 1 starts on the root id, which RefreshCategoryTableView lists
                            // as the first cell.
                            m_nowSelect_category1 = m_root.Value.category_id;
                            if (m_nowSelect_itemNo == string.Empty)
                            {
                                RefreshCategoryTableView();
                            }
                            else
                            {
                                Debug.Log("跳转到itemNo=" + m_nowSelect_itemNo + "的分类去");
                                FindItemWhichCategory(m_nowSelect_itemNo);
                            }
                        }
                    }
                }
            });
        }
        else
        {
            m_nowSelect_category1 = m_root.Value.category_id;
            if (m_nowSelect_itemNo == string.Empty)
            {
                RefreshCategoryTableView();
            }
            else
            {
                Debug.Log("跳转到itemNo=" + m_nowSelect_itemNo + "的分类去");
                FindItemWhichCategory(m_nowSelect_itemNo);
            }
        }
        // The slide-in starts at once, without waiting for the HTTP response: the panel is placed
        // at x=1000 and moved to local x=0 over 0.5 s.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(1000, 0);
        GetComponent<RectTransform>().DOLocalMoveX(0.0f, 0.5f);
        gameObject.SetActive(true);
    }
    /// <summary>
    /// Asks the server where an item sits in the current tree and selects that path, using only the
    /// first record. Depth 1 sets level 1; depth 2 sets level 2 and its parent as level 1; depth 3
    /// sets level 3 and its parent as level 2, then finds level 1 locally. Example: id 57, parent
    /// 12, depth 3 gives level 3 = 57, level 2 = 12, and level 1 = the node whose children hold 12.
    /// </summary>
    private void FindItemWhichCategory(string itemNo)
    {
        if (!m_root.HasValue)
        {
            return;
        }

        // cf_root is the unsorted tree; the depth-3 lookup below only needs membership, not order.
        CategoryFormat cf_root = m_root.Value;
        int categoryTreeID = cf_root.category_id;
        string paramater = string.Format("http://api.furnish.example/deco/item/category/get/?no={0}&tree_id={1}", itemNo, categoryTreeID);

        NetManager.SendHttpRequest(paramater, null, (NetManager.HttpData httpData) =>
        {
            JsonData tempJsonData = JsonMapper.ToObject(httpData.resp.DataAsText);
            {
                JsonData dataJsonData = tempJsonData["data"];
                if (dataJsonData != null)
                {
                    if (dataJsonData["records"] != null)
                    {
                        IList<JsonData> recordsArrayJsonData = dataJsonData["records"].ValueAsArray();
                        for (int i = 0; i < recordsArrayJsonData.Count; ++i)
                        {
                            int id = recordsArrayJsonData[i]["id"].ValueAsInt();
                            int parentid = recordsArrayJsonData[i]["parent_id"].ValueAsInt();
                            int depth = recordsArrayJsonData[i]["depth"].ValueAsInt();
                            // A record with any other depth sets no selection but still fills the
                            // search box.
                            if (depth == 1)
                            {
                                m_nowSelect_category1 = id;
                            }
                            else if (depth == 2)
                            {
                                m_nowSelect_category2 = id;
                                m_nowSelect_category1 = parentid;
                            }
                            else if (depth == 3)
                            {
                                m_nowSelect_category3 = id;
                                m_nowSelect_category2 = parentid;
                                // The record gives only one parent, so the grandparent is found by
                                // scanning the level-1 nodes. If none holds that parent, level 1
                                // keeps its earlier value.
                                for (int j = 0; j < cf_root.children.Count; ++j)
                                {
                                    CategoryFormat cf1 = cf_root.children[j];
                                    for (int k = 0; k < cf1.children.Count; ++k)
                                    {
                                        if (m_nowSelect_category2 == cf1.children[k].category_id)
                                        {
                                            m_nowSelect_category1 = cf1.category_id;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (input_search != null)
                            {
                                // The search box shows the matched category's alias.
                                input_search.text = recordsArrayJsonData[i]["alias_name"].ValueAsString();
                            }
                            break;
                        }
                    }
                }
                // Runs even when the response has no data, so the tables still render with the
                // selection active() left.
                RefreshCategoryTableView();
            }
        });
    }
    /// <summary>
    /// Orders a node's children by order_id, recursively, by building new lists. The passed node's
    /// children field is replaced rather than reordered, so m_root's lists keep server order when a
    /// copy is sorted. Sibling ids must be unique, because Dictionary.Add throws on a duplicate
    /// key.
    /// </summary>
    private void SortCategoryDic(ref CategoryFormat cf)
    {
        Dictionary<string, CategoryFormat> tempCFDic = new Dictionary<string, CategoryFormat>();
        for (int i = 0; i < cf.children.Count; ++i)
        {
            tempCFDic.Add(cf.children[i].category_id.ToString(), cf.children[i]);
        }
        List<KeyValuePair<string, CategoryFormat>> list = new List<KeyValuePair<string, CategoryFormat>>(tempCFDic);
        // Sort the list
        list.Sort(
            delegate (KeyValuePair<string, CategoryFormat> s1, KeyValuePair<string, CategoryFormat> s2)
            {
                return ((s1.Value.order_id > s2.Value.order_id) ? 1 : -1);
            });
        List<CategoryFormat> sortedCFList = new List<CategoryFormat>();
        foreach (KeyValuePair<string, CategoryFormat> kvPair in list)
        {
            sortedCFList.Add(kvPair.Value);
        }
        cf.children = sortedCFList;

        // 继续往下递归分类
        for (int i = 0; i < cf.children.Count; ++i)
        {
            // childCategory is a struct copy, so it is written back after the recursive call;
            // without the write-back its sorted children would be lost.
            CategoryFormat childCategory = cf.children[i];
            SortCategoryDic(ref childCategory);
            cf.children[i] = childCategory;
        }
    }
    /// <summary>
    /// Builds a node from a tree record and recurses into its children array in server order; a
    /// record without children becomes a leaf with an empty list.
    /// </summary>
    private CategoryFormat RecordCategoryDic(JsonData record)
    {
        string name = record["name"].ValueAsString();
        string alias_name = record["alias_name"].ValueAsString();
        int category_id = record["id"].ValueAsInt();
        int depth = record["depth"].ValueAsInt();
        int order_id = record["order_id"].ValueAsInt();
        int parent_id = -1;
        if (record["parent_id"] != null)
        {
            parent_id = record["parent_id"].ValueAsInt();
        }
        CategoryFormat cf = new CategoryFormat();
        cf.category_id = category_id;
        cf.name = name;
        cf.alias_name = alias_name;
        cf.depth = depth;
        cf.order_id = order_id;
        cf.children = new List<CategoryFormat>();
        if (record["children"] != null)
        {
            IList<JsonData> children = record["children"].ValueAsArray();
            for (int i = 0; i < children.Count; ++i)
            {
                JsonData childRecord = children[i];
                var childDic = RecordCategoryDic(childRecord);
                cf.children.Add(childDic);
            }
        }

        return cf;
    }
    /// <summary>
    /// Synthetic level-1 entry with id -2, which VisitItemTableView turns into a favorites request.
    /// It has no children, so choosing it empties levels 2 and 3.
    /// </summary>
    private CategoryFormat GetMyFavorites()
    {
        CategoryFormat cf = new CategoryFormat();
        cf.category_id = -2;
        cf.name = "我的收藏";
        cf.depth = 1;
        cf.order_id = 0;
        cf.children = new List<CategoryFormat>();
        return cf;
    }
    /// <summary>
    /// Synthetic level-1 entry with id -3, which VisitItemTableView turns into a request for the
    /// user's own items; like favorites, it has no subcategories.
    /// </summary>
    private CategoryFormat GetMyModels()
    {
        CategoryFormat cf = new CategoryFormat();
        cf.category_id = -3;
        cf.name = "我的模型";
        cf.depth = 1;
        cf.order_id = 0;
        cf.children = new List<CategoryFormat>();
        return cf;
    }
    /// <summary>
    /// Placeholder node that pads a table up to a minimum cell count. Callers pass ids of -100 and
    /// below, which the click handlers skip. A depth of 0 only logs a message and still returns a
    /// node.
    /// </summary>
    private CategoryFormat GetEmpty(int depth, int id)
    {
        if (depth == 0)
        {
            Debug.Log("BUG:添加的空cell单元分类深度必须大于0");
        }
        CategoryFormat cf = new CategoryFormat();
        cf.category_id = id;
        cf.name = string.Empty;
        cf.depth = depth;
        cf.order_id = 0;
        cf.children = new List<CategoryFormat>();
        return cf;
    }
    /// <summary>
    /// Rebuilds the three category tables from a freshly sorted copy of m_root, slides levels 2 and
    /// 3 in or out, and loads the first page of the deepest selected category. Each reset flag goes
    /// to its table's RefreshView; the click handlers pass false for the clicked table and every
    /// table above it.
    /// </summary>
    private void RefreshCategoryTableView(bool reset1 = true, bool reset2 = true, bool reset3 = true)
    {
        if (!m_root.HasValue)
        {
            return;
        }
        CategoryFormat cf_root = m_root.Value;
        SortCategoryDic(ref cf_root);
        // refresh category1
        if (tableView_category1 != null)
        {
            Dictionary<string, object> dic1 = new Dictionary<string, object>();
            {
                // This rename and the sort apply only to the local copy; m_root keeps its server
                // name and order.
                cf_root.name = "全部";
                // With no level-1 choice, the root entry is selected, and its id is what
                // VisitItemTableView receives.
                if (m_nowSelect_category1 == -1)
                {
                    m_nowSelect_category1 = cf_root.category_id;
                }
                // Level-1 order is root, favorites, own models, then the root's children. Ids are
                // dictionary keys, so a child id equal to the root's, -2 or -3 would make Add
                // throw.
                dic1.Add(cf_root.category_id.ToString(), cf_root);

                dic1.Add((-2).ToString(), GetMyFavorites());
                dic1.Add((-3).ToString(), GetMyModels());

                for (int i = 0; i < cf_root.children.Count; ++i)
                {
                    dic1.Add(cf_root.children[i].category_id.ToString(), cf_root.children[i]);
                }
                int count = dic1.Count;
                // Pads the table to five cells. Example: a root with one child gives 4 entries, so
                // one placeholder with id -100 is added; with two missing, the ids are -100 and
                // -101.
                if (count < 5)
                {
                    int depth = 1;
                    for (int i = 0; i < 5 - count; ++i)
                    {
                        int emptyId = -depth * 100 - i;
                        dic1.Add(emptyId.ToString(), GetEmpty(depth, emptyId));
                    }
                }
            }
            // Each row's data is the key/value pair itself; the delegates in Start parse the key
            // back into the id.
            List<object> dataArray1 = new List<object>();
            foreach (KeyValuePair<string, object> kvPair in dic1)
            {
                dataArray1.Add(kvPair);
            }
            tableView_category1.RefreshView(dataArray1, reset1);
        }
        // refresh category2
        if (tableView_category2 != null)
        {
            Dictionary<string, object> dic2 = new Dictionary<string, object>();
            // Level 2 is filled only when the level-1 id is found among the root's children. The
            // special negative ids fail this check outright, so they leave level 2 empty.
            if (m_nowSelect_category1 > -1)
            {
                for (int i = 0; i < cf_root.children.Count; ++i)
                {
                    if (cf_root.children[i].category_id == m_nowSelect_category1)
                    {
                        CategoryFormat cf1 = cf_root.children[i];
                        // The level-1 node heads its own list under the shared label and is the
                        // default level-2 choice, so the item list then shows the whole level-1
                        // category.
                        cf1.name = "全部";
                        if (m_nowSelect_category2 == -1)
                        {
                            m_nowSelect_category2 = cf1.category_id;
                        }
                        dic2.Add(cf1.category_id.ToString(), cf1);
                        for (int j = 0; j < cf1.children.Count; ++j)
                        {
                            dic2.Add(cf1.children[j].category_id.ToString(), cf1.children[j]);
                        }
                        break;
                    }
                }
            }
            // count is taken before padding, so it tells whether any real entries exist. Padding
            // brings the table to six cells with ids -200, -201 and so on.
            int count = dic2.Count;
            if (count < 6)
            {
                int depth = 2;
                for (int i = 0; i < 6 - count; ++i)
                {
                    int emptyId = -depth * 100 - i;
                    dic2.Add(emptyId.ToString(), GetEmpty(depth, emptyId));
                }
            }
            List<object> dataArray2 = new List<object>();
            foreach (KeyValuePair<string, object> kvPair in dic2)
            {
                dataArray2.Add(kvPair);
            }
            // With real entries, the panel slides to x=923.5 and the hide button appears.
            // Otherwise levels 2 and 3 slide to x=1136, the same position HideCategoryList uses.
            if (count > 0)
            {
                btn_hideCategory.gameObject.SetActive(true);
                tableView_category2.RefreshView(dataArray2, reset2);

                UIImageMoveTo("immidiatly", tableView_category2.GetComponent<Image>(), new Vector2(1136, 0), new Vector2(923.5f, 0), 0.5f);
            }
            else
            {
                btn_hideCategory.gameObject.SetActive(false);

                UIImageMoveTo("immidiatly", tableView_category2.GetComponent<Image>(), new Vector2(923.5f, 0), new Vector2(1136, 0), 0.5f);
                if (tableView_category3 != null)
                {
                    UIImageMoveTo("immidiatly", tableView_category3.GetComponent<Image>(), new Vector2(817.25f, 0), new Vector2(1136, 0), 0.5f);
                }
            }
        }
        // refresh category3
        if (tableView_category3 != null)
        {
            Dictionary<string, object> dic3 = new Dictionary<string, object>();
            // Level 3 lists the children of the selected level-2 node. When level 2 is the head
            // entry, its id is the level-1 id, which matches no level-2 child unless one shares
            // it, so level 3 stays empty.
            if (m_nowSelect_category1 > -1 && m_nowSelect_category2 > -1)
            {
                for (int i = 0; i < cf_root.children.Count; ++i)
                {
                    if (cf_root.children[i].category_id == m_nowSelect_category1)
                    {
                        CategoryFormat cf1 = cf_root.children[i];
                        for (int j = 0; j < cf1.children.Count; ++j)
                        {
                            if (cf1.children[j].category_id == m_nowSelect_category2)
                            {
                                CategoryFormat cf2 = cf1.children[j];
                                for (int k = 0; k < cf2.children.Count; ++k)
                                {
                                    dic3.Add(cf2.children[k].category_id.ToString(), cf2.children[k]);
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
            }
            int count = dic3.Count;
            // Pads the table to six cells with ids -300, -301 and so on.
            if (count < 6)
            {
                int depth = 3;
                for (int i = 0; i < 6 - count; ++i)
                {
                    int emptyId = -depth * 100 - i;
                    dic3.Add(emptyId.ToString(), GetEmpty(depth, emptyId));
                }
            }
            List<object> dataArray3 = new List<object>();
            foreach (KeyValuePair<string, object> kvPair in dic3)
            {
                dataArray3.Add(kvPair);
            }
            // Real level-3 entries slide that panel to x=817.25 and show the hide button;
            // otherwise it slides out to x=1136.
            if (count > 0)
            {
                btn_hideCategory.gameObject.SetActive(true);
                tableView_category3.RefreshView(dataArray3, reset3);

                UIImageMoveTo("immidiatly", tableView_category3.GetComponent<Image>(), new Vector2(1136, 0), new Vector2(817.25f, 0), 0.5f);
            }
            else
            {
                UIImageMoveTo("immidiatly", tableView_category3.GetComponent<Image>(), new Vector2(817.25f, 0), new Vector2(1136, 0), 0.5f);
            }
        }
        // refresh item
        int viewCategoryID = -1;
        if (m_nowSelect_category3 > -1)
        {
            viewCategoryID = m_nowSelect_category3;
        }
        else
        {
            if (m_nowSelect_category2 > -1)
            {
                viewCategoryID = m_nowSelect_category2;
            }
            else
            {
                viewCategoryID = m_nowSelect_category1;
            }
        }
        // Asks for the first page of 24 items and resets the item table.
        VisitItemTableView(viewCategoryID, 0, 24, true);
    }
    /// <summary>
    /// Builds the request for one page of items. Non-negative ids query that category. -2 queries
    /// favorites within the tree and so needs m_root; -3 queries the user's own items; -4 runs a
    /// search with the input text. Any other negative id, or -4 with an empty box, sends nothing
    /// and leaves the item table as it was.
    /// </summary>
    private void VisitItemTableView(int willVisitCategoryID, int startIndex = 0, int count = 24, bool reset = true)
    {
        string paramater = string.Empty;
        if (willVisitCategoryID > -1)
        {
            paramater = string.Format("http://api.furnish.example/deco/item/list/?start_index={0}&count={1}&category_id={2}", startIndex, count, willVisitCategoryID);
        }
        else
        {
            if (willVisitCategoryID == -2) //my favorite
            {
                int categoryTreeID = m_root.Value.category_id;
                paramater = string.Format("http://api.furnish.example/deco/item/favorites/?start_index={0}&count={1}&category_id={2}", startIndex, count, categoryTreeID);
            }
            else if (willVisitCategoryID == -3) //my own model
            {
                paramater = string.Format("http://api.furnish.example/deco/item/own/?start_index={0}&count={1}", startIndex, count);
            }
            else if (willVisitCategoryID == -4) // search
            {
                string input_content = string.Empty;
                if (input_search != null)
                {
                    input_content = input_search.text;
                }
                if (input_content.Length > 0)
                {
                    // The query is wrapped in quotes and URL-escaped.
                    paramater = string.Format("http://api.furnish.example/deco/item/search/?start_index={0}&count={1}&query=\"{2}\"", startIndex, count, Uri.EscapeDataString(input_content));
                }
            }
        }

        if (paramater.Length > 0)
        {
            NetManager.SendHttpRequest(paramater, null, (NetManager.HttpData httpData) =>
            {
                JsonData tempJsonData = JsonMapper.ToObject(httpData.resp.DataAsText);
                {
                    JsonData dataJsonData = tempJsonData["data"];
                    if (dataJsonData != null)
                    {
                        // Maps position in this page (0, 1, 2, ...) to item number, giving the
                        // contiguous keys RefreshItemTableView indexes.
                        Dictionary<int, string> noDic = new Dictionary<int, string>();
                        if (dataJsonData["records"] != null)
                        {
                            IList<JsonData> recordsArrayJsonData = dataJsonData["records"].ValueAsArray();
                            for (int i = 0; i < recordsArrayJsonData.Count; ++i)
                            {
                                string no = recordsArrayJsonData[i]["no"].ValueAsString();
                                string asset_no = recordsArrayJsonData[i]["asset_no"].ValueAsString();
                                // Each item is cached before display: its asset number is stored
                                // under its item number in the prefs, and the full record goes to
                                // ItemManager, where OnNotificationADD_FURNITURE_TO_SCENE later
                                // reads it with GetItem.
                                SelfPlayerPrefs.GetInstance.SetString(no, asset_no);
                                ItemManager.GetInstance.RecordItem(recordsArrayJsonData[i]);
                                noDic.Add(i, no);
                            }
                            // A later page with no results changes nothing. A reset request
                            // refreshes even when empty, so an empty first page clears the table.
                            if (reset || noDic.Count > 0)
                            {
                                RefreshItemTableView(noDic, startIndex, reset);
                            }
                        }
                        else
                        {
                            // Without a records field, only a request for the first page clears
                            // the list.
                            if (startIndex == 0)
                            {
                                RefreshItemTableView(noDic, 0, true);
                            }
                        }
                    }
                }
            });
        }
    }
    /// <summary>
    /// Packs item numbers four to a row, keys each row by its absolute row number, and passes
    /// startIndex/4 as the row offset. Example: startIndex 24 with 10 items gives rows cell_line6,
    /// cell_line7 and cell_line8, holding 4, 4 and 2 numbers. noes must be keyed 0 to Count-1, as
    /// VisitItemTableView builds it.
    /// </summary>
    private void RefreshItemTableView(Dictionary<int, string> noes, int startIndex = 0, bool reset = true)
    {
        if (tableView_item != null)
        {
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            for (int i = 0; i < noes.Count; i += 4)
            {
                List<string> itemNos = new List<string>();
                itemNos.Add(noes[i]);
                if (noes.Count > i + 1)
                {
                    itemNos.Add(noes[i + 1]);
                }
                if (noes.Count > i + 2)
                {
                    itemNos.Add(noes[i + 2]);
                }
                if (noes.Count > i + 3)
                {
                    itemNos.Add(noes[i + 3]);
                }
                dic.Add("cell_line" + ((startIndex + i) / 4).ToString(), itemNos);
            }
            List<object> dataArray = new List<object>();
            foreach (KeyValuePair<string, List<string>> kvPair in dic)
            {
                dataArray.Add(kvPair);
            }
            tableView_item.RefreshView(dataArray, reset, startIndex / 4);
            // The empty-state child is hidden on each refresh and shown only after a reset that
            // produced no rows.
            Transform emptyUITs = tableView_item.transform.FindChild("bg_emptyUI");
            if (emptyUITs)
            {
                emptyUITs.gameObject.SetActive(false);
            }
            if (reset && dataArray.Count == 0)
            {
                emptyUITs.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Slides levels 2 and 3 to x=1136 and hides the button. Selections and table contents are
    /// kept, so ShowCategoryList or a repeat level-1 click can bring the panels back.
    /// </summary>
    private void HideCategoryList()
    {
        if (tableView_category2 != null)
        {
            UIImageMoveTo("immidiatly", tableView_category2.GetComponent<Image>(), new Vector2(923.5f, 0), new Vector2(1136, 0), 0.5f);
        }
        if (tableView_category3 != null)
        {
            UIImageMoveTo("immidiatly", tableView_category3.GetComponent<Image>(), new Vector2(817.25f, 0), new Vector2(1136, 0), 0.5f);
        }
        btn_hideCategory.gameObject.SetActive(false);
    }
    /// <summary>
    /// Index 2 slides level 2 to x=923.5 and index 3 slides level 3 to x=817.25. Any other index
    /// moves nothing but still shows the hide button.
    /// </summary>
    private void ShowCategoryList(int index)
    {
        if (index == 2)
        {
            if (tableView_category2 != null)
            {
                UIImageMoveTo("immidiatly", tableView_category2.GetComponent<Image>(), new Vector2(1136, 0), new Vector2(923.5f, 0), 0.5f);
            }
        }
        if (index == 3)
        {
            if (tableView_category3 != null)
            {
                UIImageMoveTo("immidiatly", tableView_category3.GetComponent<Image>(), new Vector2(1136, 0), new Vector2(817.25f, 0), 0.5f);
            }
        }
        btn_hideCategory.gameObject.SetActive(true);
    }
    #region button on click platform

    /// <summary>
    /// Asks PopupManager to close the window by name; both the close button and the notification
    /// handler go through here.
    /// </summary>
    private void close()
    {
        PopupManager.CloseWindow("ItemListWindow");
    }
    /// <summary>
    /// Empties the item table with a reset, unloads unused assets, parks levels 2 and 3 off screen
    /// and deactivates the object. m_root and the selections are kept; active() resets the
    /// selections on the next opening.
    /// </summary>
    public void Close()
    {
        if (tableView_item != null)
        {
            tableView_item.RefreshView(new List<object>(), true);
        }
        Resources.UnloadUnusedAssets();
        HideCategoryList();
        gameObject.SetActive(false);
    }
    private void OnClose(GameObject go)
    {
        close();
    }

    //隐藏第二级和 第三级目录
    private void OnHideCategory(GameObject go)
    {
        HideCategoryList();
    }
    /// <summary>
    /// Switches level 1 to the search id -4 and clears levels 2 and 3; an empty box does nothing.
    /// The response only decides whether to refresh. RefreshCategoryTableView then sends the search
    /// again through VisitItemTableView with -4, and that request fills the item rows.
    /// </summary>
    private void OnSearch(GameObject go)
    {
        string input_content = string.Empty;
        if (input_search != null)
        {
            input_content = input_search.text;
        }
        if (input_content.Length <= 0)
        {
            return;
        }
        int startIndex = 0;
        int count = 24;
        bool reset = true;
        m_nowSelect_category1 = -4;
        m_nowSelect_category2 = -1;
        m_nowSelect_category3 = -1;
        string paramater = string.Format("http://api.furnish.example/deco/item/search/?start_index={0}&count={1}&query=\"{2}\"", startIndex, count, Uri.EscapeDataString(input_content));
        NetManager.SendHttpRequest(paramater, null, (NetManager.HttpData httpData) =>
        {
            JsonData tempJsonData = JsonMapper.ToObject(httpData.resp.DataAsText);
            {
                JsonData dataJsonData = tempJsonData["data"];
                if (dataJsonData != null)
                {
                    RefreshCategoryTableView();
                }
            }
        });
    }
    #endregion
    #region notification platform
    /// <summary>
    /// Handles a request to put an item into the scene. A missing or empty itemNo shows a warning
    /// and stops. If the window is open, the UUID from active() is carried over and the window
    /// closes; otherwise an empty UUID is passed. Nothing is created when ItemManager has no record
    /// for that number.
    /// </summary>
    void OnNotificationADD_FURNITURE_TO_SCENE(NotifyEvent e)
    {
        Dictionary<string, string> heap = e.Params;
        string itemNo = string.Empty;
        if (heap.ContainsKey("itemNo"))
        {
            itemNo = heap["itemNo"];
        }
        if (itemNo.Length == 0)
        {
            WarningManager.errors.Add(new WarningModel("找不到该物品", null, null, 1.0f, "确定", "取消"));
            return;
        }
        string next_itemUUID = string.Empty;
        if (this.gameObject.activeSelf)
        {
            next_itemUUID = m_nowSelect_itemUUID;
            close();
        }
        ItemManager.ItemDetailData? item = ItemManager.GetInstance.GetItem(itemNo);
        if (item.HasValue)
        {
            ItemManager.ItemDetailData idd = item.Value;
            CreateWorld.CreateFurniture(idd, next_itemUUID);
        }
    }
    #endregion
    /// <summary>
    /// Wires the three buttons, then gives each table a render delegate and a click delegate; the
    /// item table also gets a third callback that loads the next page. Finally, each entry of
    /// listener is registered with the notification center.
    /// </summary>
    void Start()
    {
        EventTriggerListener.Get(btn_close.gameObject).onClick = OnClose;
        EventTriggerListener.Get(btn_hideCategory.gameObject).onClick = OnHideCategory;
        EventTriggerListener.Get(btn_search.gameObject).onClick = OnSearch;
        // tableview delegate
        if (tableView_category1 != null)
        {
            tableView_category1.SetDelegate((int index, GameObject cell, object data) =>
            {
                // Rows come from RefreshCategoryTableView as string-keyed pairs, and the key
                // parses back into the category id.
                KeyValuePair<string, object> kvPair = (KeyValuePair<string, object>)data;

                int selfCategoryID = int.Parse(kvPair.Key);
                string text = ((CategoryFormat)kvPair.Value).name;
                Text textComponent = cell.transform.Find("Button/Text").GetComponent<Text>();
                Image imageComponent = cell.transform.Find("Button/Image").GetComponent<Image>();
                cell.transform.Find("NoSelected").gameObject.SetActive(false);
                cell.transform.Find("Selected").gameObject.SetActive(false);
                textComponent.text = text;
                // The icon is looked up by display name, so every head entry sharing a label uses
                // the same icon. When no sprite is found, the image is drawn white while
                // unselected.
                imageComponent.sprite = Resources.Load("UI/icon_" + text, typeof(Sprite)) as Sprite;
                // The selected cell gets the highlight color and the Selected marker; the others
                // get black text and the NoSelected marker.
                if (selfCategoryID == m_nowSelect_category1)
                {
                    textComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                    if (imageComponent.sprite)
                    {
                        imageComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                    }
                    cell.transform.Find("Selected").gameObject.SetActive(true);
                }
                else
                {
                    textComponent.color = new Color(0f, 0f, 0f);
                    if (imageComponent.sprite)
                    {
                        imageComponent.color = new Color(0f, 0f, 0f);
                    }
                    else
                    {
                        imageComponent.color = new Color(1f, 1f, 1f);
                    }
                    cell.transform.Find("NoSelected").gameObject.SetActive(true);
                }
                // No standard cell carries the id -4, so during a search the root cell is
                // highlighted instead.
                if(m_nowSelect_category1 == -4) // 特殊分类：搜索
                {
                    if(m_root != null)
                    {
                        int searchCategoryID = (int)m_root.Value.category_id;
                        if (selfCategoryID == searchCategoryID)
                        {
                            textComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                            if (imageComponent.sprite)
                            {
                                imageComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                            }
                            cell.transform.Find("NoSelected").gameObject.SetActive(false);
                            cell.transform.Find("Selected").gameObject.SetActive(true);
                        }
                    }
                }
            }, (int index, GameObject cell, object data) =>
            {
                KeyValuePair<string, object> kvPair = (KeyValuePair<string, object>)data;
                int selfCategoryID = int.Parse(kvPair.Key);
                if (selfCategoryID <= -100) // 排除占位cell单元
                {
                    return;
                }
                // A repeat click on the selected level-1 cell changes no selection but reopens the
                // panels HideCategoryList moved away. Level 3 reopens only if it has a selection,
                // or if the selected level-2 node has children.
                if (selfCategoryID == m_nowSelect_category1)
                {
                    // 同一个分类点击则再次打开二三级菜单
                    if (m_nowSelect_category3 > -1)
                    {
                        ShowCategoryList(2);
                        ShowCategoryList(3);
                    }
                    else if (m_nowSelect_category2 > -1)
                    {
                        ShowCategoryList(2);
                        bool hasThirdCategory = false;
                        CategoryFormat cf_root = m_root.Value;
                        if (m_nowSelect_category1 > -1)
                        {
                            for (int i = 0; i < cf_root.children.Count; ++i)
                            {
                                if (cf_root.children[i].category_id == m_nowSelect_category1)
                                {
                                    CategoryFormat cf1 = cf_root.children[i];
                                    for (int j = 0; j < cf1.children.Count; ++j)
                                    {
                                        if (m_nowSelect_category2 == cf1.children[j].category_id)
                                        {
                                            if (cf1.children[j].children.Count > 0)
                                            {
                                                hasThirdCategory = true;
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        if (hasThirdCategory)
                        {
                            ShowCategoryList(3);
                        }
                    }
                    return;
                }
                // A new level-1 choice clears the deeper levels. Passing false keeps the level-1
                // table from resetting, while levels 2 and 3 reset.
                m_nowSelect_category1 = selfCategoryID;
                m_nowSelect_category2 = -1;
                m_nowSelect_category3 = -1;
                RefreshCategoryTableView(false);
                // The search box shows the alias of a real subcategory and is cleared for the root
                // and the special entries.
                if (input_search != null)
                {
                    if (selfCategoryID > -1)
                    {
                        if (selfCategoryID != m_root.Value.category_id)
                        {
                            input_search.text = ((CategoryFormat)kvPair.Value).alias_name;
                        }else
                        {
                            input_search.text = string.Empty;
                        }
                    }
                    else
                    {
                        input_search.text = string.Empty;
                    }
                }
            }, null);
        }
        if (tableView_category2 != null)
        {
            tableView_category2.SetDelegate((int index, GameObject cell, object data) =>
            {
                KeyValuePair<string, object> kvPair = (KeyValuePair<string, object>)data;
                int selfCategoryID = int.Parse(kvPair.Key);
                string text = ((CategoryFormat)kvPair.Value).name;
                Text textComponent = cell.transform.Find("Button/Text").GetComponent<Text>();
                Image imageComponent = cell.transform.Find("Button/Image").GetComponent<Image>();
                cell.transform.Find("NoSelected").gameObject.SetActive(false);
                cell.transform.Find("Selected").gameObject.SetActive(false);
                textComponent.text = text;
                imageComponent.sprite = Resources.Load("UI/icon_" + text, typeof(Sprite)) as Sprite;
                if (selfCategoryID == m_nowSelect_category2)
                {
                    textComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                    if (imageComponent.sprite)
                    {
                        imageComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                    }
                    cell.transform.Find("Selected").gameObject.SetActive(true);
                }
                else
                {
                    textComponent.color = new Color(0f, 0f, 0f);
                    if (imageComponent.sprite)
                    {
                        imageComponent.color = new Color(0f, 0f, 0f);
                    }
                    else
                    {
                        imageComponent.color = new Color(1f, 1f, 1f);
                    }
                    cell.transform.Find("NoSelected").gameObject.SetActive(true);
                }
            }, (int index, GameObject cell, object data) =>
            {
                KeyValuePair<string, object> kvPair = (KeyValuePair<string, object>)data;
                int selfCategoryID = int.Parse(kvPair.Key);
                if (selfCategoryID <= -100) // 排除占位cell单元
                {
                    return;
                }
                // Unlike level 1, clicking the already selected level-2 cell does nothing.
                if (selfCategoryID == m_nowSelect_category2)
                {
                    return;
                }
                // Only level 3 is cleared; the level-1 and level-2 tables refresh without reset.
                m_nowSelect_category2 = selfCategoryID;
                m_nowSelect_category3 = -1;
                RefreshCategoryTableView(false, false);
                if (input_search != null)
                {
                    input_search.text = ((CategoryFormat)kvPair.Value).alias_name;
                }
            }, null);
        }
        if (tableView_category3 != null)
        {
            tableView_category3.SetDelegate((int index, GameObject cell, object data) =>
            {
                KeyValuePair<string, object> kvPair = (KeyValuePair<string, object>)data;
                int selfCategoryID = int.Parse(kvPair.Key);
                string text = ((CategoryFormat)kvPair.Value).name;
                Text textComponent = cell.transform.Find("Button/Text").GetComponent<Text>();
                Image imageComponent = cell.transform.Find("Button/Image").GetComponent<Image>();
                cell.transform.Find("NoSelected").gameObject.SetActive(false);
                cell.transform.Find("Selected").gameObject.SetActive(false);
                textComponent.text = text;
                imageComponent.sprite = Resources.Load("UI/icon_" + text, typeof(Sprite)) as Sprite;
                if (selfCategoryID == m_nowSelect_category3)
                {
                    textComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                    if (imageComponent.sprite)
                    {
                        imageComponent.color = new Color(0f, 0.7529412f, 0.78039217f);
                    }
                    cell.transform.Find("Selected").gameObject.SetActive(true);
                }
                else
                {
                    textComponent.color = new Color(0f, 0f, 0f);
                    if (imageComponent.sprite)
                    {
                        imageComponent.color = new Color(0f, 0f, 0f);
                    }
                    else
                    {
                        imageComponent.color = new Color(1f, 1f, 1f);
                    }
                    cell.transform.Find("NoSelected").gameObject.SetActive(true);
                }
            }, (int index, GameObject cell, object data) =>
            {
                KeyValuePair<string, object> kvPair = (KeyValuePair<string, object>)data;
                int selfCategoryID = int.Parse(kvPair.Key);
                if (selfCategoryID <= -100) // 排除占位cell单元
                {
                    return;
                }
                if (selfCategoryID == m_nowSelect_category3)
                {
                    return;
                }
                // Level 3 is the deepest level, so nothing is cleared and no category table
                // resets.
                m_nowSelect_category3 = selfCategoryID;
                RefreshCategoryTableView(false, false, false);
                if (input_search != null)
                {
                    input_search.text = ((CategoryFormat)kvPair.Value).alias_name;
                }
            }, null);
        }
        if (tableView_item != null)
        {
            tableView_item.SetDelegate((int index, GameObject cell, object data) =>
            {
                // Each item row carries up to four item numbers for ItemListCell.
                KeyValuePair<string, List<string>> kvPair = (KeyValuePair<string, List<string>>)data;
                List<string> itemNos = kvPair.Value;
                cell.GetComponent<ItemListCell>().RefreshItems(itemNos);
            }, (int index, GameObject cell, object data) =>
            {

            }, (int index, object data) =>
            {
                // The next page starts after the given row: row 5 holding 4 items gives
                // start_index 24, and row 8 holding 2 items gives 34.
                KeyValuePair<string, List<string>> kvPair = (KeyValuePair<string, List<string>>)data;
                List<string> itemNos = kvPair.Value;
                int start_index = index * 4 + itemNos.Count;
                // Uses the same deepest-selection rule as RefreshCategoryTableView, and passes
                // reset false so the page lands at its own row offset.
                int viewCategoryID = -1;
                if (m_nowSelect_category3 > -1)
                {
                    viewCategoryID = m_nowSelect_category3;
                }
                else
                {
                    if (m_nowSelect_category2 > -1)
                    {
                        viewCategoryID = m_nowSelect_category2;
                    }
                    else
                    {
                        viewCategoryID = m_nowSelect_category1;
                    }
                }
                VisitItemTableView(viewCategoryID, start_index, 24, false);
                Debug.Log("物品列表到底了，继续往下拉24个物品(start_index=" + start_index + ",cell_index=" + index + ")");
            });
        }

        // platform begin
        listener.Add(NotifyType.ADD_FURNITURE_TO_SCENE, OnNotificationADD_FURNITURE_TO_SCENE);
        foreach (KeyValuePair<NotifyType, EventListenerDelegate> kvPair in listener)
        {
            NotifacitionCenter.GetInstance.RegisterObserver(kvPair.Key, kvPair.Value);
        }
        // platform end
    }
    #region OnDestroy
    /// <summary>
    /// Removes each observer Start registered, using the same key and delegate pairs.
    /// </summary>
    void OnDestroy()
    {
        #region platform begin
        foreach (KeyValuePair<NotifyType, EventListenerDelegate> kvPair in listener)
        {
            NotifacitionCenter.GetInstance.RemoveObserver(kvPair.Key, kvPair.Value);
        }
        #endregion
    }
    #endregion
}
