/*
 * Shows a modal dialog with two panels, a notice panel and a pop panel. It runs one
 * caller-supplied action when a confirm button is pressed or a countdown runs out. Each Show
 * method activates the object, picks a panel, sets its text, stores the action and sets isClose to
 * decide whether a click hides the dialog. The ShowDownload variants keep the dialog open and
 * relabel the button; the URL variant also shows a button that opens a browser link. The cancel
 * button exits the app.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using System;

public class UpgradeDialogLayer : MonoBehaviour
{
    //提示弹窗
    public GameObject nodeNotice;
    public Text TxtNotice;
    public Button BtnNoticeSure;
    public Button BtnNoticeOpen;
    public Text TxtBtnNoticeSure;
    /// <summary>
    /// Both ShowDownload methods clear it, so the dialog stays visible after their action runs.
    /// Every other Show sets it again.
    /// </summary>
    private bool isClose = true;
    /// <summary>
    /// Only the URL variant of ShowDownload clears it, and nothing sets it back. From then on, each
    /// handled click disables the notice confirm button.
    /// </summary>
    private bool isEnable = true;
    private string openUrl = "";

    //标准弹窗
    public GameObject nodePop;
    public Text TxtPop;
    public Button BtnPopSure;
    public Button BtnPopCancel;
    
    public Action btnClickAction = null;

    // Use this for initialization
    void Start ()
    {
        // Both confirm buttons share OnBtnClick, so either panel runs the same stored action.
        TouchEventListener.AddOn(BtnNoticeOpen.gameObject).onClick = this.OnBtnOpenClick;
        TouchEventListener.AddOn(BtnNoticeSure.gameObject).onClick = this.OnBtnClick;

        TouchEventListener.AddOn(BtnPopSure.gameObject).onClick = this.OnBtnClick;
        TouchEventListener.AddOn(BtnPopCancel.gameObject).onClick = this.OnBtnCancelClick;
    }
	
	// Update is called once per frame
	void Update ()
    {
	}

    private void OnBtnOpenClick(GameObject go, string eventTag, PointerEventData eventData)
    {
        WebUtil.OpenBrowserUrl(openUrl);
    }

    private void OnBtnCancelClick(GameObject go, string eventTag, PointerEventData eventData)
    {
        LuaCall.ExitApp(); 
    }

    private void OnBtnClick(GameObject go, string eventTag, PointerEventData eventData)
    {
        // Stopping any running CountDown keeps an old countdown from later clicking on behalf of a
        // newly shown dialog.
        StopAllCoroutines();

        // The action is cleared and the dialog closed before it runs, so further clicks do nothing
        // until a new Show call sets it again, and a Show call made by the action stays shown.
        if (btnClickAction != null)
        {
            Action action = btnClickAction;
            btnClickAction = null;

            if (isClose)
            {
                this.gameObject.SetActive(false);
                nodePop.SetActive(false);
                nodeNotice.SetActive(false);
            }

            if (!isEnable) {
                BtnNoticeSure.enabled = false;
                BtnNoticeSure.interactable = false;
            }

            action();
            _l.l("on btn click.");
        }
    }



    public void ShowNotice(string msg, Action btnClick) {
        isClose = true;
        this.gameObject.SetActive(true);
        nodeNotice.SetActive(true);
        nodePop.SetActive(false);
        TxtNotice.text = msg;

        this.btnClickAction = btnClick;
    }

    public void ShowDownload(string msg, Action btnClick)
    {
        isClose = false;
        this.gameObject.SetActive(true);
        nodeNotice.SetActive(true);
        nodePop.SetActive(false);
        TxtNotice.text = msg;
        TxtBtnNoticeSure.text = "下 载";
        BtnNoticeSure.gameObject.SetActive(true);

        this.btnClickAction = btnClick;
    }

    public void ShowDownload(string msg, string openUrl, Action btnClick)
    {
        isClose = false;
        isEnable = false;
        this.openUrl = openUrl;
        this.gameObject.SetActive(true);
        nodeNotice.SetActive(true);
        nodePop.SetActive(false);
        TxtNotice.text = msg;
        TxtBtnNoticeSure.text = "下 载";
        BtnNoticeSure.gameObject.SetActive(true);

        this.btnClickAction = btnClick;

        if (_v.isNotEmpty(this.openUrl))
        {
            TxtBtnNoticeSure.text = "直接下载";
            TxtBtnNoticeSure.fontSize = 40;
            // With a URL, the confirm button moves to x = -140 while BtnNoticeOpen is shown.
            Vector3 newPos = BtnNoticeSure.transform.localPosition;
            newPos.x = -140;
            BtnNoticeSure.transform.localPosition = newPos;
            BtnNoticeOpen.gameObject.SetActive(true);
        }
    }

    public void ShowConfirm(string msg, Action btnClick)
    {
        isClose = true;
        this.gameObject.SetActive(true);
        nodePop.SetActive(true);
        nodeNotice.SetActive(false);
        TxtPop.text = msg;

        this.btnClickAction = btnClick;
    }

    public void ShowPop(string msg, Action btnClick)
    {
        isClose = true;
        _l.l("ShowPop:" + msg);
        this.gameObject.SetActive(true);
        nodePop.SetActive(true);
        nodeNotice.SetActive(false);
        TxtPop.text = msg;

        this.btnClickAction = btnClick;
    }

    /// <summary>
    /// Counts down on the notice button label and then clicks it. With the default 3, the label
    /// reads 确定(3), 确定(2), 确定(1), one second apart.
    /// </summary>
    public void BtnCountdown(int time = 3) {

        StartCoroutine(CountDown(TxtBtnNoticeSure, time));
    }

    public void BtnPopCountdown(int time = 3) {
        Text txtBtnPopSure = BtnPopSure.GetComponentInChildren<Text>();
        StartCoroutine(CountDown(txtBtnPopSure, time));
    }

    IEnumerator CountDown(Text text, int time)
    {
        for (int i = time; i > 0; i--) {
            text.text = "确定" + "(" + i + ")";
            yield return new WaitForSeconds(1);
        }
        yield return new WaitForEndOfFrame();
        // The simulated click passes nulls, which OnBtnClick never reads.
        OnBtnClick(null, null, null);
    }
}
