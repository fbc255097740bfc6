// Stand-in for Live2D Cubism's CubismParameter: one model parameter, its Id (the GameObject's name) and Value.
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismParameter : MonoBehaviour
    {
        // The real SDK names each parameter's GameObject after its Id.
        public string Id
        {
            get { return name; }
        }

        [SerializeField]
        public float Value;
    }
}
