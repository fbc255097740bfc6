// Stand-in for Utage's MinAttribute: an inspector lower bound on a number field (no effect at run time).
using System;
using UnityEngine;

namespace Utage
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class MinAttribute : PropertyAttribute
    {
        public float Min { get; }

        public MinAttribute(float min)
        {
            Min = min;
        }
    }
}
