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
        // judged as seen from the camera. The hit collider must sit two levels below an
        // EnemyControl.
        if (Physics.Raycast(sceneCamera.transform.position, dir, out RaycastHit hit, dir.magnitude))
        {
            EnemyControl enemyControl = hit.collider.transform.parent.parent.transform.GetComponent<EnemyControl>();
            if(enemyControl.isActive)
            {
                _l.l(" 碰撞到 " + enemyControl.gameObject.name + " indexId: " + enemyControl.indexId);
                collisionLuaBack.Call(enemyControl.indexId, transform.position);
            }
        }

    }
}
