using UnityEngine;
using XLua;

public class BulletControl : MonoBehaviour
{
    public bool isActive = false;

    public int indexId = 0;

    public LuaFunction collisionLuaBack = null;

    public GameObject sceneCamera;
    void Start()
    {
        sceneCamera = GameObject.Find("AircraftGameLayer/cameraman/camera");
    }

    private void OnEnable()
    {

    }

    private void OnDisable()
    {

    }

    void Update()
    {
        Vector3 dir = (transform.position - sceneCamera.transform.position) * 3f;
        Debug.DrawRay(sceneCamera.transform.position, dir, Color.blue);
        // The ray runs from the camera through the bullet to three times its distance, so hits are
        // judged as seen from the camera. Only a collider two levels below an EnemyControl counts
        // as a hit; scenery, bullets and the aircraft are passed over.
        if (Physics.Raycast(sceneCamera.transform.position, dir, out RaycastHit hit, dir.magnitude))
        {
            Transform holder = hit.collider.transform.parent;
            EnemyControl enemyControl = holder != null && holder.parent != null ? holder.parent.GetComponent<EnemyControl>() : null;
            if(enemyControl != null && enemyControl.isActive)
            {
                _l.l(" 碰撞到 " + enemyControl.gameObject.name + " indexId: " + enemyControl.indexId);
                collisionLuaBack.Call(enemyControl.indexId, transform.position);
            }
        }

    }
}
