// Stand-in for the RainMaker asset (DigitalRuby.RainMaker): holds the rain's intensity; no drops
// are drawn.
using UnityEngine;

namespace DigitalRuby.RainMaker
{
    public class RainScript2D : MonoBehaviour
    {
        public float RainIntensity;
    }
}
