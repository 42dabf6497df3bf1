/*
 * Steers the aircraft only in Position mode: each frame it eases toward targetPosition minus
 * offset, banks by the sideways step and moves the camera rig to a fifth of its x. Update relies
 * on Start having found the cameraman object.
 */
using UnityEngine;

public class AircraftControl : MonoBehaviour
{
    public enum ControlType
    {
        Position = 1,
        Direction = 2,
        Rocker = 3
    }

    public ControlType controlType= ControlType.Position;
    public bool isSelf;
    public Vector3 offset = Vector3.zero;

    public Vector3 towardDirection = Vector3.zero;

    public Vector3 targetPosition = Vector3.zero;

    public float moveSpeed = 1;


    public float speedAddition = 1;

    public GameObject cameraMan;

    void Start()
    {
        cameraMan = GameObject.Find("AircraftGameLayer/cameraman");
    }

    void Update()
    {
        if (controlType == ControlType.Position)
        {
            Vector3 pos = Vector3.Lerp(transform.position, targetPosition - offset, Time.deltaTime * 5);
            Vector3 dir = pos - transform.position;
            // A sideways step of 0.1 gives -0.1 * 300 = -30 degrees of roll, already the clamp
            // limit.
            transform.rotation = Quaternion.Euler(0, 0, Mathf.Clamp(-dir.x * 300, -30, 30));
            transform.position = pos;
            cameraMan.transform.position = new Vector3(pos.x * 0.2f, 0, 0);
        }
    }
}
