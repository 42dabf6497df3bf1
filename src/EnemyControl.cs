/*
 * Turns an active enemy to face its frame-to-frame motion and projects its collision sphere as
 * seen from a viewpoint 15 units up, so other code can test hits in flat coordinates. OnEnable
 * registers the enemy with SkyForceMgr and resets lifeTime, and OnDisable removes it. Update needs
 * Start to have found the model child and OnEnable the collision child.
 */
using System;
using UnityEngine;
using XLua;

public class EnemyControl : MonoBehaviour
{
    public bool isActive = false;

    public int indexId = 0;

    public Vector3 lastPosition = Vector3.zero;
    public float lifeTime = 0;
    private GameObject model;
    private float angleX;
    private float angleY;
    private float angleZ;
    private Vector3 lastLocalPos;

    public Vector3 visionCollisionPoint= Vector3.zero;

    private GameObject collision;
    private float collisionRadius;
    public float visionCollisionRadius;

    const int CameraHeight = 15;
    public LuaFunction hitedLuaBack = null;
    void Start()
    {

        model = transform.Find("model").gameObject;

    }

    private void OnEnable()
    {
        lifeTime = 0;
        collision = transform.Find("collision").gameObject;
        collisionRadius = collision.transform.localScale.x / 2f;
        SkyForceMgr.Instance.addEnemy(this);
    }

    private void OnDisable()
    {
        SkyForceMgr.Instance.removeEnemy(this);
    }

    void Update()
    {
        if (isActive)
        {
            lifeTime += Time.deltaTime;
            Vector3 dir = transform.position - lastPosition;
            if (dir.sqrMagnitude > 0)
            {
                lastLocalPos = transform.InverseTransformPoint(lastPosition);
                model.transform.localRotation = Quaternion.Euler(0,90, -Mathf.Clamp(lastLocalPos.z * 10000, -45, 45));

                angleY = -getAngle(new Vector2(dir.x, dir.z));
                angleZ = getAngle(new Vector2(new Vector2(dir.x, dir.z).magnitude, dir.y));
                transform.rotation = Quaternion.Euler(0, angleY, angleZ);
            }
            lastPosition = transform.position;
            updateVisionData();
        }

    }

    /// <summary>
    /// Returns the direction of pt in degrees from +x, in 0 to 360: (0,1) gives 90 and (0,-1) gives
    /// -90, which becomes 270. Update calls it only after checking that the movement is non-zero,
    /// so pt.magnitude is not zero there.
    /// </summary>
    private float getAngle(Vector2 pt)
    {
        float angle = 57.29578f * (float)Math.Acos(pt.x / pt.magnitude);
        if (pt.y < 0) angle = -angle;

        if (angle < 0)
            angle = 360 + angle;
        return angle;

    }

    private void updateVisionData()
    {
        //计算飞机躺平后的数据
        Vector3 pt = collision.transform.position;
        //--已知碰撞点碰撞半径计算 对应的屏幕中坐标点 和屏幕中对应的半径 用于飞机碰撞检测
        
        visionCollisionPoint = new Vector3(0, 0, 0);
        // Perspective scaling from height 15: a point at y = 5 is scaled by 15 / 10, so x = 2
        // becomes 3, and the radius grows by the same factor.
        visionCollisionPoint.x = CameraHeight * pt.x / (CameraHeight - pt.y);
        visionCollisionPoint.z = CameraHeight * pt.z / (CameraHeight - pt.y);
        visionCollisionRadius= CameraHeight * collisionRadius / (CameraHeight - pt.y);

    }



}
