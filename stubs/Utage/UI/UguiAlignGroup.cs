// Stand-in for Utage's UguiAlignGroup: a layout parent whose children are created from a prefab or destroyed together.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class UguiAlignGroup : MonoBehaviour
    {
        public void DestroyAllChildren()
        {
            var children = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                children.Add(transform.GetChild(i).gameObject);
            }
            foreach (GameObject child in children)
            {
                child.transform.SetParent(null, false);
                Destroy(child);
            }
        }

        public List<GameObject> AddChildrenFromPrefab(int count, GameObject prefab)
        {
            var list = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                GameObject go = Instantiate(prefab, transform, false);
                go.SetActive(true);
                list.Add(go);
            }
            return list;
        }
    }
}
