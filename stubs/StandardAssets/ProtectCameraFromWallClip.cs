// Stand-in for Unity's Standard Assets: the camera script's field that Build.cs moves.
using UnityEngine;

namespace UnityStandardAssets.Cameras
{
    /// <summary>
    /// Field only; the Standard Assets script also pulls the camera in each LateUpdate.
    /// </summary>
    public class ProtectCameraFromWallClip : MonoBehaviour
    {
        public float closestDistance = 0.5f;
    }
}
