/*
 * Keeps an in-memory cache of item detail records, parsed from JSON objects and keyed by their no
 * field. One shared instance is created on first access of GetInstance; RecordItem fills the cache
 * and GetItem reads from it.
 */
using LitJson;
using System.Collections.Generic;

public class ItemManager
{
    /// <summary>
    /// Flat value type holding one item's fields; because it is a struct, GetItem hands out a copy,
    /// and changes to that copy do not reach the cache.
    /// </summary>
    public struct ItemDetailData
    {
        public string no;
        public string asset_no;
        public string spu_id;
        public float trim_width;
        public float trim_length;
        public float trim_height;
        public string preview_url;
        public float length;
        public float width;
        public float height;
        public int author_id;
        public int user_id;
        public int sale_count;
        public int unit;
        public int create_time;
        public int modify_time;
        public string name;
        public string sku_id;
        public int inner_type;
        public float photo_scale;
        public int system_type;
        public int render_status;
        public string product_link;
        public string top_url;
        public int sub_type;
        public float price;
        public int is_public;
        public int id;
        public int salable;
        public int state;
        public float flat_height;
        public int scalable;
    }



    private static ItemManager m_instance;

    public static ItemManager GetInstance{
        get{
            if(m_instance == null){
                m_instance = new ItemManager();
            }
            return m_instance;
        }
        // Assignments through the setter are discarded; the property always yields the lazily
        // created instance.
        set{

        }
    }

    /// <summary>
    /// Keyed by ItemDetailData.no, holding one entry per item number.
    /// </summary>
    private Dictionary<string, ItemDetailData> m_items = new Dictionary<string, ItemDetailData>();
    
    /// <summary>
    /// Returns null for an item never recorded. The no argument must not be null, since Dictionary
    /// rejects null keys with ArgumentNullException.
    /// </summary>
    public ItemDetailData? GetItem(string no){
        if(m_items.ContainsKey(no)){
            return m_items[no];
        }
        return null;
    }

    public void RecordItem(JsonData record){
        // Each field is read by name through the ValueAs helpers; author_id is not read here and
        // stays at its default of 0.
        ItemDetailData item = new ItemDetailData();
        item.no = record["no"].ValueAsString();
        item.asset_no = record["asset_no"].ValueAsString();
        item.spu_id = record["spu_id"].ValueAsString();
        item.trim_width = record["trim_width"].ValueAsFloat();
        item.trim_length = record["trim_length"].ValueAsFloat();
        item.trim_height = record["trim_height"].ValueAsFloat();
        item.preview_url = record["preview_url"].ValueAsString();
        item.length = record["length"].ValueAsFloat();
        item.width = record["width"].ValueAsFloat();
        item.height = record["height"].ValueAsFloat();
        item.user_id = record["user_id"].ValueAsInt();
        item.sale_count = record["sale_count"].ValueAsInt();
        item.unit = record["unit"].ValueAsInt();
        item.create_time = record["create_time"].ValueAsInt();
        item.modify_time = record["modify_time"].ValueAsInt();
        item.name = record["name"].ValueAsString();
        item.sku_id = record["sku_id"].ValueAsString();
        item.inner_type = record["inner_type"].ValueAsInt();
        item.photo_scale = record["photo_scale"].ValueAsFloat();
        item.system_type = record["system_type"].ValueAsInt();
        item.render_status = record["render_status"].ValueAsInt();
        item.product_link = record["product_link"].ValueAsString();
        item.top_url = record["top_url"].ValueAsString();
        item.sub_type = record["sub_type"].ValueAsInt();
        item.price = record["price"].ValueAsFloat();
        item.is_public = record["is_public"].ValueAsInt();
        item.id = record["id"].ValueAsInt();
        item.salable = record["salable"].ValueAsInt();
        item.state = record["state"].ValueAsInt();
        item.flat_height = record["flat_height"].ValueAsFloat();
        item.scalable = record["scalable"].ValueAsInt();

        // A record whose no was already seen replaces the earlier entry, so the latest call for an
        // item number wins.
        if(!m_items.ContainsKey(item.no)){
            m_items.Add(item.no, item);
        }else{
            m_items[item.no] = item;
        }
    }
}
