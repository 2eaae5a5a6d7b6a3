/*
 * Tags a level part; EndlessLevel reads IsTutorial from a cannon's parent part.
 */
using UnityEngine;

namespace CannonRun
{
    public class LevelPart : MonoBehaviour
    {
        public bool IsTutorial;
    }
}
