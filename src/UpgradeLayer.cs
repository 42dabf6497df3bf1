/*
 * Shows the upgrade screen's progress bar and calls LoadFinished once, when the bar is full and
 * callers have set both NoticeFinished and GatewayFinished. Start loads the skin's two upgrade
 * bundles and, when they finish, places the background prefab under layerpos. ChangeProgress and
 * SetProgress only raise the target, which Update approaches by 0.01 × rate per frame.
 */
using UnityEngine;
using UnityEngine.UI;


public class UpgradeLayer : MonoBehaviour
{
    public Text txtVersion;
    public Text txtMsg;
    public Text txtHealthAdvice;
    public Image proBar;
    private float currentVal;
    private bool isCallFinish;
    private float rate = 1.0f;

    public System.Action LoadFinished { set; get; }
    public bool GatewayFinished { set; get; }
    public bool NoticeFinished { set; get; }

    public Transform layerpos;

	// Use this for initialization
	void Start ()
    {

        isCallFinish = false;
        GatewayFinished = false;
        NoticeFinished = false;

        string skinPathTag = CustomerUtil.Instance.getSkinTag();
        string[] bundleNames = new string[2];
        // Bundle paths use the lowercased skin tag, while the prefab path keeps its original case.
        bundleNames[0] = "skins/" + skinPathTag.ToLower() + "/res/upgrade_res.ab";
        bundleNames[1] = "skins/" + skinPathTag.ToLower() + "/res/upgrade_pfb.ab";

        LuaCall.LoadBundles(bundleNames, (int pro)=> {
            }, () => {
                string prefabPath = "Assets/Modular/Skins/" + skinPathTag + "/Res/Upgrade/UpgradeBgLayer.prefab";
                var item = Instantiate(BundleMgr.Instance.LoadPrefab(prefabPath), layerpos);
                item.transform.localPosition = Vector3.zero;
            }, false);
    }

    // Update is called once per frame
    void Update()
    {
        if (proBar.fillAmount < currentVal)
        {
            proBar.fillAmount += 0.01f * rate;
        }

        // isCallFinish limits this to a single call. LoadFinished must be set before all three
        // conditions hold.
        if (!isCallFinish && NoticeFinished && GatewayFinished && proBar.fillAmount >= 1)
        {
            isCallFinish = true;
            LoadFinished();
        }
        
	}

    public void ShowVersion() {
        if (txtVersion)
        {
            txtVersion.text = LuaCall.GetVersionStr();
        }
    }

    public void ChangeProgress(string msg, int progress)
    {
        SetMsg(msg);
        _l.l("ChangeProgress:" + msg + ", progress:" + progress);
        
        if (currentVal < (progress/100.0f))
        {
            currentVal = (progress / 100.0f);
        }
    }

    public void SetMsg(string msg) {
        if (txtMsg && _v.isNotEmpty(msg))
        {
            txtMsg.text = msg;
        }
    }

    public void ResetProgress() {
        // The bar restarts from empty and the speed returns to 1.
        rate = 1;
        proBar.fillAmount = 0;
        currentVal = 0;
    }

    public void SetProgress(double progress) {
        // Truncates to a whole percent first, so 0.257 becomes 25 and a target of 0.25.
        int temp = (int)(progress * 100);
        if (currentVal < temp / 100.0f)
        {
            currentVal = temp / 100.0f;
        }
    }

    public void SetBarSpeed(float rate) {
        this.rate = rate;
    }
}
