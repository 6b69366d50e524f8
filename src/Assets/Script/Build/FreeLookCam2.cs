/*
 * While the left mouse button is held, horizontal mouse motion turns the rig's yaw, and vertical
 * motion tilts its first child's pitch, clamped to -45..75 degrees.
 */
using UnityEngine;

namespace UnityStandardAssets.Cameras
{
    public class FreeLookCam2 : MonoBehaviour
    {
        public float turnSpeed = 3f;

        void Update()
        {
            if (!Input.GetMouseButton(0)) return;
            Vector3 e = transform.localEulerAngles;
            transform.localEulerAngles = new Vector3(e.x, e.y + Input.GetAxis("Mouse X") * turnSpeed, e.z);
            Transform pivot = transform.GetChild(0);
            e = pivot.localEulerAngles;
            // localEulerAngles reports 0–360, so 350 becomes -10 before the change. With Mouse Y 1
            // and turnSpeed 3 that gives -13, inside the clamp.
            float x = Mathf.Clamp((e.x > 180 ? e.x - 360 : e.x) - Input.GetAxis("Mouse Y") * turnSpeed, -45, 75);
            pivot.localEulerAngles = new Vector3(x, e.y, e.z);
        }
    }
}
