using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shakes the camera it is on, for harvests and revives.
/// </summary>
public class CMCameraShaker : MonoBehaviour
{
    [Range(0f, 2f)] public float duration = 0.3f;
    [Range(0f, 2f)] public float strength = 0.3f;

    public void Shake()
    {
        transform.DOShakePosition(duration, strength);
    }
}
