/*
 * Keeps an undo/redo history of furniture placement as a list of recorded states plus an index
 * marking the insertion point, so the step at index minus one is the one currently shown. Each
 * recording inserts at the index, advances it and drops every step after it, so a new action
 * discards the redo tail. Furniture states are recorded one at a time or gathered between
 * "groupBegin" and "groupEnd" into one Group step, and the history is reset and seeded from scene
 * JSON on load. Moving backward or forward shifts the index, re-applies the step before it to the
 * objects under "models", and posts the new indices.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

//撤销流程管理器
public class SaveManager
{
    /// <summary>
    /// Only Furniture, Remove and Group steps are acted on when stepping; other kinds are stored
    /// but restore nothing.
    /// </summary>
    public enum SaveType
    {
        Clean = 0,
        LineWall = 1,
        ArcWall = 2,
        Remove = 3,
        Door = 5,
        Furniture = 7,
        Group = 10,
    }
    /// <summary>
    /// One recorded state of a piece of furniture, or, for Group, a list of such states applied
    /// together.
    /// </summary>
    class OneStep
    {
        public SaveType savetype;
        public string uid; //iPad生成的uid编号 Furniture类型
        public string itemNo;  //家具标准编码  Furniture类型
        public float x;
        public float y;
        public float z;
        /// <summary>
        /// Holds the model's Y Euler angle, which is written back as the Y angle on restore.
        /// </summary>
        public float rotationZ;
        public bool flip;
        public float width;
        /// <summary>
        /// height holds the collider's scaled Z size and length its scaled Y size, crossed relative
        /// to the axis names.
        /// </summary>
        public float height;
        public float length;
        /// <summary>
        /// Filled only for Group steps; copy and both equality operators ignore it.
        /// </summary>
        public List<OneStep> groups = new List<OneStep>();

        public OneStep()
        {

        }

        /// <summary>
        /// copy other into this
        /// </summary>
        /// <param name="other"></param>
        public void copy(OneStep other)
        {
            // groups is not copied, so the target keeps its own list.
            this.savetype = other.savetype;
            this.uid = other.uid;
            this.itemNo = other.itemNo;
            this.x = other.x;
            this.y = other.y;
            this.z = other.z;
            this.rotationZ = other.rotationZ;
            this.flip = other.flip;
            this.width = other.width;
            this.height = other.height;
            this.length = other.length;
        }

        /// <summary>
        /// Compares every field except groups; RecordCanvasStep uses it to skip a state equal to
        /// the one just before the index.
        /// </summary>
        public static bool operator ==(OneStep thiz, OneStep other)
        {
            if (thiz.savetype != other.savetype) return false;
            if (thiz.uid != other.uid) return false;
            if (thiz.itemNo != other.itemNo) return false;
            if (thiz.x != other.x) return false;
            if (thiz.y != other.y) return false;
            if (thiz.z != other.z) return false;
            if (thiz.rotationZ != other.rotationZ) return false;
            if (thiz.flip != other.flip) return false;
            if (thiz.width != other.width) return false;
            if (thiz.height != other.height) return false;
            if (thiz.length != other.length) return false;

            return true;
        }

        /// <summary>
        /// Checks the same fields as ==, so the two operators always give opposite answers.
        /// </summary>
        public static bool operator !=(OneStep thiz, OneStep other)
        {
            if (thiz.savetype != other.savetype) return true;
            if (thiz.uid != other.uid) return true;
            if (thiz.itemNo != other.itemNo) return true;
            if (thiz.x != other.x) return true;
            if (thiz.y != other.y) return true;
            if (thiz.z != other.z) return true;
            if (thiz.rotationZ != other.rotationZ) return true;
            if (thiz.flip != other.flip) return true;
            if (thiz.width != other.width) return true;
            if (thiz.height != other.height) return true;
            if (thiz.length != other.length) return true;

            return false;
        }
    }
    private static SaveManager m_instance;
    /// <summary>
    /// Insertion point into m_steps, equal to the number of steps up to and including the one
    /// shown; 0 when the history is empty.
    /// </summary>
    private int m_nowStepIndex;
    private List<OneStep> m_steps = new List<OneStep>();
    /// <summary>
    /// Furniture states gathered between groupBegin and groupEnd, waiting to become one Group step.
    /// </summary>
    private List<OneStep> m_oneStep_group = new List<OneStep>();
    /// <summary>
    /// Created on first read; the setter ignores assignments.
    /// </summary>
    public static SaveManager GetInstance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new SaveManager();
            }
            return m_instance;
        }
        set
        {

        }
    }

    public int GetNowMaxStepCount()
    {
        return m_steps.Count;
    }

    // 发出每一步变化的通知
    private void NotifyStepIndexChange()
    {
        Dictionary<string, string> userinfo = new Dictionary<string, string>();//定义一个字典缓存数据，这个是规定好的
        // Both values are zero-based: one seeded step at index 1 reports max_index 0 and now_index
        // 0, and an empty history reports -1 for both.
        userinfo.Add("max_index", (m_steps.Count - 1).ToString());
        userinfo.Add("now_index", (m_nowStepIndex - 1).ToString());
        //发送通知
        NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.SAVE_MANAGER_STEP_INDEX_CHANGE, userinfo, this));
    }

    // 清空所有的保存的步骤
    public void CleanAllSteps()
    {
        CleanAllSteps(ref m_steps);
        NotifyStepIndexChange();
    }

    // 清空给定的保存的步骤
    private void CleanAllSteps(ref List<OneStep> targetStep)
    {
        // Only the main history resets the index; clearing the pending group leaves it alone.
        if (targetStep == m_steps)
        {
            m_nowStepIndex = 0;
        }

        targetStep.Clear();
    }

    //清空一个组的保存的步骤 
    private void CleanOneStepGroup()
    {
        CleanAllSteps(ref m_oneStep_group);
    }

    // 记录整体操作
    public void RecordCanvasStep(string name)
    {
        // Names other than these two are ignored.
        if (name == "groupBegin")
        {// “开始多选”
            // Starting a group drops any states left pending from an unfinished one.
            CleanOneStepGroup();
        }
        else if (name == "groupEnd")
        {// “结束多选”
            OneStep onestep = new OneStep();
            onestep.savetype = SaveType.Group;

            //深度拷贝m_oneStep_group
            for (int i = 0; i < m_oneStep_group.Count; i++)
            {
                // The group gets its own list of copied steps, so clearing m_oneStep_group
                // afterward leaves it intact.
                OneStep step = new OneStep();
                step.copy(m_oneStep_group[i]);
                onestep.groups.Add(step);
            }
            // Even an empty group is recorded. Inserting and trimming drops the redo tail: with 5
            // steps and index 3, the insert makes 6, the index becomes 4, and the two steps after
            // it are removed, leaving 4.
            m_steps.Insert(m_nowStepIndex, onestep);
            m_nowStepIndex++;
            //把后面的步骤都删掉
            m_steps.RemoveRange(m_nowStepIndex, m_steps.Count - m_nowStepIndex);

            CleanOneStepGroup();
            NotifyStepIndexChange();
        }
    }

    //记录家具操作
    public void RecordCanvasStep(Furniture furn, bool isGroup = false, SaveType type = SaveType.Furniture)
    {
        // Reads the model's transform and its BoxCollider, so the furniture needs a BoxCollider.
        GameObject model = furn.gameObject;

        //记录位置
        Vector3 pos = model.transform.position;
        //记录旋转
        float rotatez = model.transform.eulerAngles.y;
        //记录缩放和镜像
        Vector3 size = model.GetComponent<BoxCollider>().size;

        // A negative X scale marks a mirrored model, and sizes are stored unsigned so flip carries
        // the sign: collider (2,1,1) at scale (-0.5,-1,1) gives flip true and all three sizes 1.
        bool flip = model.transform.localScale.x > 0 ? false : true;
        float size_x = Mathf.Abs(size.x * model.transform.localScale.x); //flip
        float size_y = Mathf.Abs(size.y * model.transform.localScale.y); //norm
        float size_z = Mathf.Abs(size.z * model.transform.localScale.z); //flip

        OneStep step = new OneStep();
        step.savetype = type;
        step.uid = furn.ID;
        step.itemNo = furn.ItemNo;
        step.x = pos.x;
        step.y = pos.y;
        step.z = pos.z;
        step.rotationZ = rotatez;
        step.flip = flip;
        step.width = size_x;
        // FurnitureChange reads height and length back in this same crossed order.
        step.height = size_z;
        step.length = size_y;

        // Group members skip the duplicate check and the notification; they enter the history only
        // when groupEnd arrives.
        if (!isGroup)
        {
            // Only the step just before the index is compared, so a repeat of an older state is
            // still recorded.
            if (m_nowStepIndex >= 1 && m_steps[m_nowStepIndex - 1] == step)
            {
                //如果前一步有重复，那么这一步放过
                return;
            }

            m_steps.Insert(m_nowStepIndex, step);
            m_nowStepIndex++;

            //把后面的步骤都删掉
            m_steps.RemoveRange(m_nowStepIndex, m_steps.Count - m_nowStepIndex);
            NotifyStepIndexChange();
        }
        else
        {
            m_oneStep_group.Add(step);
        }
    }

    //向后（撤销）
    public void RecordStepBackward()
    {
        // The index never drops below 2 here, so m_steps[0], the step seeded from the loaded
        // scene, is never applied.
        if (m_nowStepIndex <= 2)
        {
            Debug.Log("已经是第一步了");
            return;
        }

        m_nowStepIndex--;
        // Re-applies the step now before the index, the state recorded one action earlier.
        StepChange();

        NotifyStepIndexChange();
    }

    //向前（重做）
    public void RecordStepForward()
    {
        // Stops once the index reaches Count, so StepChange never reads past the end.
        if (m_nowStepIndex >= m_steps.Count)
        {
            Debug.Log("已经是最后一步了");
            return;
        }

        m_nowStepIndex++;
        StepChange();

        NotifyStepIndexChange();
    }

    void StepChange()
    {
        // The index is the insertion point, so the state shown is the step before it.
        OneStep cur_step = m_steps[m_nowStepIndex - 1];

        if (cur_step.savetype == SaveType.Furniture)
        {
            FurnitureChange(cur_step);
        }
        else if (cur_step.savetype == SaveType.Remove)
        {
            RemoveChange(cur_step);
        }
        else if (cur_step.savetype == SaveType.Group)
        {
            // Members are applied in list order, so a later member with the same uid wins.
            for (int i = 0; i < cur_step.groups.Count; i++)
            {
                OneStep step = cur_step.groups[i];

                if (step.savetype == SaveType.Furniture)
                {
                    FurnitureChange(step);
                }
                else if (step.savetype == SaveType.Remove)
                {
                    RemoveChange(step);
                }
            }
        }

        // Index 2 is the earliest state backward can reach, so arriving there clears every
        // furniture selection.
        if (m_nowStepIndex == 2)
        {
            NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE, null, this));
        }
    }

    void RemoveChange(OneStep step)
    {
        // FurnitureChange reactivates and repositions the model first; it is then hidden and its
        // Furniture disabled, so a Remove step shows the item as removed.
        GameObject model = FurnitureChange(step);
        if (model)
        {
            //从remove重新回撤回家具带来的去除家具
            NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE, null, this));
            model.SetActive(false);
            model.GetComponent<Furniture>().enabled = false;
        }
    }

    GameObject FurnitureChange(OneStep step)
    {
        string uid = step.uid;
        string itemNo = step.itemNo;

        // Only direct children of the "models" object are searched, and the first with a matching
        // ID is used; no match returns null.
        GameObject rootObj = GameObject.Find("models");
        for (int i = 0; i < rootObj.transform.childCount; i++)
        {
            GameObject modelobj = rootObj.transform.GetChild(i).gameObject;
            Furniture furnment = modelobj.GetComponent<Furniture>();
            if (furnment && furnment.ID == uid)
            {
                // A model hidden by a Remove step is shown again before its state is applied.
                if (!modelobj.activeSelf)
                    modelobj.SetActive(true);

                if (!furnment.enabled)
                    furnment.enabled = true;

                // If the item number differs, the model is reactivated and returned but its
                // transform is left as it is.
                if (furnment.ItemNo == itemNo)
                {
                    #region 恢复位置、旋转和缩放
                    Vector3 pos = new Vector3(step.x, step.y, step.z);
                    float rotatez = step.rotationZ;
                    int flip = step.flip == true ? 1 : 0;
                    float sizex = step.width;
                    float sizey = step.height;
                    float sizez = step.length;

                    Vector3 size = modelobj.GetComponent<BoxCollider>().size;
                    // Inverts the recording: scale is stored size over collider size, with length
                    // on Y and height on Z. Collider (2,1,1) with width 1, length 1, height 1
                    // gives (0.5,1,1); X is negated when flipped and Y always is, giving
                    // (-0.5,-1,1) for a flipped model.
                    Vector3 cansisize = new Vector3(sizex / size.x, sizez / size.y, sizey / size.z);
                    modelobj.transform.localScale = new Vector3(((flip == 1) ? (-1) : 1) * cansisize.x, -cansisize.y, cansisize.z);
                    modelobj.transform.position = pos;
                    // X is fixed at -90 and only the recorded Y angle is restored.
                    modelobj.transform.eulerAngles = new Vector3(-90, rotatez, 0);
                    furnment.SetFurnitureSize(sizex, sizez);

                    // Clears all selections, then selects just this model.
                    NotifacitionCenter.GetInstance.PostNotification(new NotifyEvent(NotifyType.UNSELECT_ALL_FURNITURE, null, this));
                    furnment.IsChosen = true;
                    #endregion
                }
                else
                {
                    Debug.Log("家具替换");
                }
                return modelobj;
            }
        }
        return null;
    }

    //记录进入app，绘制初始场景后的第一步
    public void RecordFirstStepByJson(JsonData data)
    {
        //每次加载json数据会重置撤销数据
        CleanAllSteps(ref m_steps);

        // The reset above sets the index to 0 without notifying; the one notification comes after
        // seeding. This list collects one Furniture state per JSON model.
        List<OneStep> list = new List<OneStep>();

        //添加家具
        if (data["models"] != null)
        {
            for (int i = 0; i < data["models"].Count; i++)
            {
                // Each model's name becomes the uid that FurnitureChange matches against
                // Furniture.ID.
                string _uid = data["models"][i]["name"].ValueAsString();
                string _itemNo = data["models"][i]["itemNo"].ValueAsString();

                //注意：width，ength，height这个与通常情况相反
                float _height = data["models"][i]["height"].ValueAsFloat() * 0.01f;//iPad默认单位是cm，要转为m
                float _width = data["models"][i]["width"].ValueAsFloat() * 0.01f;
                float _length = data["models"][i]["length"].ValueAsFloat() * 0.01f;

                // Positions and sizes are divided by 100; rotationZ is kept as read.
                float _x = data["models"][i]["x"].ValueAsFloat() * 0.01f;
                float _y = data["models"][i]["y"].ValueAsFloat() * 0.01f;
                float _z = data["models"][i]["z"].ValueAsFloat() * 0.01f;

                float _r = data["models"][i]["rotationZ"].ValueAsFloat();

                int _mirror = data["models"][i]["mirror"].ValueAsInt();

                OneStep step = new OneStep();

                step.savetype = SaveType.Furniture;
                step.uid = _uid;
                step.itemNo = _itemNo;
                step.x = _x;
                // JSON z becomes height above the ground offset and JSON y becomes negated Z: x
                // 100, y 200, z 0 gives (1, groundoffsetY, -2).
                step.y = _z + CreateWorld.groundoffsetY;
                step.z = -_y;
                step.rotationZ = _r;
                // Only mirror 1 counts as flipped.
                step.flip = _mirror == 1 ? true : false;
                step.width = _width;
                step.height = _height;
                step.length = _length;

                //加入家具操作时添加到撤销功能里面
                list.Add(step);
            }
        }

        OneStep gstep = new OneStep();

        //记录讲入工程的第一个步骤
        gstep.savetype = SaveType.Group;
        // The seed step takes the list itself and is added even when no models are read, leaving
        // one step with index 1.
        gstep.groups = list;


        m_steps.Insert(m_nowStepIndex, gstep);
        m_nowStepIndex++;

        //把后面的步骤都删掉
        m_steps.RemoveRange(m_nowStepIndex, m_steps.Count - m_nowStepIndex);
        NotifyStepIndexChange();
    }
}
