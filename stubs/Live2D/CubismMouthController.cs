// Stand-in for Live2D Cubism's MouthMovement namespace (only imported by the game): the mouth controller, state only.
using UnityEngine;

namespace Live2D.Cubism.Framework.MouthMovement
{
    public class CubismMouthController : MonoBehaviour
    {
    }
}
