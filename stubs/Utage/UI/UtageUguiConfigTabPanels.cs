// Stand-in for Utage's UtageUguiConfigTabPanels: shows the config panel whose tab is selected.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class UtageUguiConfigTabPanels : MonoBehaviour
    {
        [SerializeField]
        protected UguiToggleGroupIndexed toggleGroup;

        [SerializeField]
        protected List<GameObject> tabPanels = new List<GameObject>();

        void Awake()
        {
            if (toggleGroup != null)
            {
                toggleGroup.OnValueChanged.AddListener(OnChangedTabIndex);
            }
        }

        public virtual void OnChangedTabIndex(int index)
        {
            for (int i = 0; i < tabPanels.Count; i++)
            {
                if (tabPanels[i] != null)
                {
                    tabPanels[i].SetActive(i == index);
                }
            }
        }
    }
}
