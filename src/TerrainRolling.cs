/*
 * Scrolls two terrain tiles toward -z at one unit per second, keeping the second 16 units further
 * along +z than the first. The roles swap once the leading tile passes -16. terrainList needs at
 * least two entries, and only the first two are used.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainRolling : MonoBehaviour
{
    public List<GameObject> terrainList;
    private GameObject curShowTarrain;

    private GameObject nextShowTarrain;

    private int cycleTimes = 0;
    // Start is called before the first frame update
    void Start()
    {
        cycleTimes = 0;
        curShowTarrain = terrainList[cycleTimes % 2];
        nextShowTarrain = terrainList[cycleTimes % 2 + 1];
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = curShowTarrain.transform.localPosition;
        Vector3 pos2 = new Vector3(pos.x, pos.y, pos.z - Time.deltaTime * 1f);

        curShowTarrain.transform.localPosition = pos2;

        nextShowTarrain.transform.localPosition = new Vector3(pos2.x, pos2.y, pos2.z + 16f);

        // At the swap the other tile sits near 0 (the old z plus 16), so it carries on from there,
        // and the old tile is placed 16 ahead of it on the next frame.
        if (curShowTarrain.transform.localPosition.z < -16)
        {
            //轮流显示
            cycleTimes++;
            curShowTarrain = terrainList[cycleTimes % 2 == 0 ? 0 : 1];
            nextShowTarrain = terrainList[cycleTimes % 2 == 0 ? 1 : 0];
        }
    }
}
