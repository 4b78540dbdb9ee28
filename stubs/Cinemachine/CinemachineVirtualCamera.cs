// Stand-in for the Cinemachine library: a virtual camera that, while it has the highest priority,
// keeps the main camera on what it follows and gives it its lens size.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };
        public Transform m_Follow;
        public int m_Priority = 10;
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public int Priority { get => m_Priority; set => m_Priority = value; }

        void LateUpdate()
        {
            var cam = Camera.main;
            if (cam == null) return;
            foreach (var other in FindObjectsOfType<CinemachineVirtualCamera>())
                if (other.m_Priority > m_Priority) return;
            cam.orthographicSize = m_Lens.OrthographicSize;
            if (m_Follow != null)
                cam.transform.position = new Vector3(m_Follow.position.x, m_Follow.position.y, cam.transform.position.z);
        }
    }
}
