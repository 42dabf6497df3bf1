/*
 * Drives a loading bar that eases toward a target value. progress sets the target and caps it at
 * 1. Update then steps the fill by 0.01 × rate per frame, refreshes the percent text and slides a
 * marker node along the bar. Once the fill reaches 1 the layer hides itself, and resetProgress
 * returns it to its 3% start.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingLayer : MonoBehaviour
{
    public Text txtPro;
    public Image proBar;
    public Text txtTip;


    private float currentVal = 0.03f;
    private float rate = 0.5f;

    public GameObject node;
    private float nodeStartPos;

    void Start()
    {
        nodeStartPos = node.transform.localPosition.x;
        _l.l("LoadingLayer start===============================" + nodeStartPos);

        progress(3);
    }

    void Update()
    {

        if (proBar.fillAmount < currentVal)
        {
            proBar.fillAmount += 0.01f * rate;
            txtPro.text = (int)(proBar.fillAmount * 100) + "%";
            if (node) { 
                // At fill 0.5 the marker sits at nodeStartPos + 713 × 0.48 + 20 × 0.5 =
                // nodeStartPos + 352.24.
                float posX = nodeStartPos + 713 * (proBar.fillAmount - 0.02f) + 20 * proBar.fillAmount;
                node.transform.localPosition = new Vector3(posX, 0, 0);
            }
        }
        if (proBar.fillAmount >= 1)
        {
            float posX = nodeStartPos + 713;
            node.transform.localPosition = new Vector3(posX, 0, 0);
            this.gameObject.SetActive(false);
        }

    }

    public void resetProgress() {
        rate = 0.5f;
        txtTip.text = "";
        this.currentVal = 0.03f;
        txtPro.text = "0%";
        proBar.fillAmount = 0.03f;
        node.transform.localPosition = new Vector3(nodeStartPos, 0, 0);
    }


    public void setMsg(string msg) {
        if ("" != msg)
        {
            txtTip.text = msg;
        }
    }

    public void SetRate(float rate)
    {
        this.rate = rate;
    }


    public void progress(int pro) {
        _l.l("loading progress {0}", pro);
        // Zero or negative values are ignored, and a value below the current target never moves it
        // back.
        if (pro > 0)
        {
            if (currentVal < pro / 100.0f)
            {
                currentVal = pro / 100.0f;
            }
        }

        if (currentVal > 1) {
            currentVal = 1;
        }
    }
}
