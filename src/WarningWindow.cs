/*
 * Shows a message window in one of two modes: a timed tip that hides itself after a delay, or a
 * dialog with one or two buttons. Each call to active replaces the text, callbacks and button
 * layout from the model. A button press runs its callback with the stored action and closes the
 * window a moment later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class WarningWindow : MonoBehaviour
{
    [SerializeField]
    private Text text;
    [SerializeField]
    private Button btn_cancel;
    [SerializeField]
    private Button btn_ok;
    [SerializeField]
    private Image bg_tip;

    WarningResult result;
    WarningResult result2;
    System.Action<bool> action;
    public void active(WarningModel value)
    {
        // A close still pending from an earlier showing would hide this one.
        CancelInvoke("close");
        this.text.text = value.value;
        this.result = value.result;
        this.result2 = value.result2;
        this.action = value.action;

        // Starts in dialog form, with the window's own Image shown and the tip background hidden;
        // a positive delay swaps the two.
        this.GetComponent<Image>().enabled = true;
        this.bg_tip.enabled = false;
        this.btn_ok.transform.FindChild("Text").GetComponent<Text>().text = value.result_words;
        this.btn_cancel.transform.FindChild("Text").GetComponent<Text>().text = value.result2_words;
        if (value.delay > 0)
        {
            this.GetComponent<Image>().enabled = false;
            this.bg_tip.enabled = true;
            // Timed tips show no buttons, and close runs after delay seconds.
            this.Invoke("close", value.delay);
        }
        this.gameObject.SetActive(true);

        if (value.delay > 0)
        {
            this.btn_cancel.gameObject.SetActive(false);
            this.btn_ok.gameObject.SetActive(false);
            return;
        }

        // With no second result, OK alone sits centered; otherwise OK goes right and Cancel left.
        if (result2 == null)
        {
            this.btn_cancel.gameObject.SetActive(false);
            this.btn_ok.transform.localPosition = new Vector3(0, -90, 0);
            this.btn_ok.gameObject.SetActive(true);
            // Assigning onClick replaces any earlier handler, so showing the window again doesn't
            // stack handlers.
            EventTriggerListener.Get(btn_ok.gameObject).onClick = closeWithResult;
        }

        else if (result2 != null)
        {
            this.btn_ok.transform.localPosition = new Vector3(100, -90, 0);
            this.btn_ok.gameObject.SetActive(true);
            EventTriggerListener.Get(btn_ok.gameObject).onClick = closeWithResult;
            this.btn_cancel.transform.localPosition = new Vector3(-100, -90, 0);
            this.btn_cancel.gameObject.SetActive(true);
            EventTriggerListener.Get(btn_cancel.gameObject).onClick = closeWithResult2;
        }
    }

    void close()
    {
        this.gameObject.SetActive(false);
    }

    public void closeWithResult(GameObject obj)
    {
        // Any pending close is cancelled and a new one is scheduled 0.01 seconds out, before the
        // callback runs with the stored action.
        if (IsInvoking("close")) CancelInvoke("close");
        Invoke("close", 0.01f);
        if (result != null)
            result(this.action);
    }

    public void closeWithResult2(GameObject obj)
    {
        // Works like closeWithResult, for the cancel button's callback.
        if (IsInvoking("close")) CancelInvoke("close");
        Invoke("close", 0.01f);
        if (result2 != null)
            result2(this.action);
    }
}
