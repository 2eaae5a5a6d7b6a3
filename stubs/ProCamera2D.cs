// Stand-in for ProCamera2D (Com.LuisPedroFonseca.ProCamera2D), a camera: it keeps the settings the
// game gives it and moves nothing, since nothing is drawn.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2D : MonoBehaviour
    {
        public Vector2 OverallOffset;

        public void Reset(bool _centerOnTargets = true)
        {
        }
    }

    public class ProCamera2DForwardFocus : MonoBehaviour
    {
        public float TopFocus;
        public bool MaintainInfluenceOnStop;
    }

    public class ProCamera2DShake : MonoBehaviour
    {
        public void Shake()
        {
        }
    }
}
