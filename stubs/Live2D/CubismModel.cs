// Stand-in for Live2D Cubism's CubismModel: a component whose parameters are the CubismParameters below it.
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismModel : MonoBehaviour
    {
        // The real model collects its parameters from its children; so does this one, on each read.
        public CubismParameter[] Parameters
        {
            get { return GetComponentsInChildren<CubismParameter>(true); }
        }
    }
}
