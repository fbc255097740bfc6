// Stand-in for Utage's SystemUi: the system overlay singleton; here only the loading indicator's requesters are kept.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class SystemUi : MonoBehaviour
    {
        static SystemUi instance;

        readonly List<object> indicatorRequests = new List<object>();

        public static SystemUi GetInstance()
        {
            if (instance == null)
            {
                instance = FindFirstObjectByType<SystemUi>(FindObjectsInactive.Include);
            }
            return instance;
        }

        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public void StartIndicator(object obj)
        {
            if (!indicatorRequests.Contains(obj))
            {
                indicatorRequests.Add(obj);
            }
        }

        public void StopIndicator(object obj)
        {
            indicatorRequests.Remove(obj);
        }
    }
}
