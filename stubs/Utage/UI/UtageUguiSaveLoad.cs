// Stand-in for Utage's UtageUguiSaveLoad: the save/load view; lists the engine's save slots as items ("Slot1".., "SlotAuto") and saves or loads on tap.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UtageExtensions;

namespace Utage
{
    public class UtageUguiSaveLoad : UguiView
    {
        [SerializeField]
        protected AdvEngine engine;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        [SerializeField]
        public UtageUguiMainGame mainGame;

        // Item template (optional: without one, or without an item component on it, the base item is added).
        [SerializeField]
        protected GameObject itemPrefab;

        [SerializeField]
        protected RectTransform itemRoot;

        [SerializeField]
        public float waitTimeOnLoad = 0.0f;

        protected bool isSave;
        protected bool isInit;

        readonly List<AdvSaveData> itemDataList = new List<AdvSaveData>();
        readonly List<GameObject> items = new List<GameObject>();

        public virtual void OpenSave(UguiView prevView)
        {
            isSave = true;
            Open(prevView);
        }

        public virtual void OpenLoad(UguiView prevView)
        {
            isSave = false;
            Open(prevView);
        }

        public override void Open(UguiView prevView)
        {
            isInit = false;
            base.Open(prevView);
            StartCoroutine(CoWaitOpen());
        }

        protected override void EndClose()
        {
            ClearItems();
            base.EndClose();
        }

        IEnumerator CoWaitOpen()
        {
            while (Engine == null || Engine.IsWaitBootLoading)
            {
                yield return null;
            }
            BuildItems();
            isInit = true;
        }

        // One item per slot of the engine's save manager (the auto slot is left out when saving).
        protected virtual void BuildItems()
        {
            ClearItems();
            itemDataList.Clear();
            AdvSaveManager saveManager = Engine.SaveManager;
            saveManager.ReadAllSaveData();
            foreach (AdvSaveData data in saveManager.GetSaveDataList())
            {
                if (isSave && data.Type == AdvSaveData.SaveDataType.Auto)
                {
                    continue;
                }
                itemDataList.Add(data);
            }
            Transform root = itemRoot != null ? (Transform)itemRoot : transform;
            for (int i = 0; i < itemDataList.Count; i++)
            {
                GameObject go = itemPrefab != null ? Instantiate(itemPrefab, root, false) : new GameObject();
                go.transform.SetParent(root, false);
                go.SetActive(true);
                items.Add(go);
                CallbackCreateItem(go, i);
            }
        }

        protected virtual void ClearItems()
        {
            foreach (GameObject go in items)
            {
                if (go != null)
                {
                    go.transform.SetParent(null, false);
                    Destroy(go);
                }
            }
            items.Clear();
        }

        protected virtual void CallbackCreateItem(GameObject go, int index)
        {
            AdvSaveData data = itemDataList[index];
            // Named and numbered by slot, so a slot keeps its name whether the auto slot is listed or not.
            int slotIndex = data.SlotIndex >= 0 ? data.SlotIndex : index;
            go.name = data.Type == AdvSaveData.SaveDataType.Auto ? "SlotAuto" : "Slot" + (slotIndex + 1);
            if (go.GetComponent<Button>() == null)
            {
                go.AddComponent<Button>();
            }
            UtageUguiSaveLoadItem item = go.GetComponent<UtageUguiSaveLoadItem>();
            if (item == null)
            {
                item = go.AddComponent<UtageUguiSaveLoadItem>();
            }
            item.EnsureParts();
            item.Init(data, OnTap, slotIndex, isSave);
        }

        // Save into the slot, or load it (only a filled slot).
        public virtual void OnTap(UtageUguiSaveLoadItem item)
        {
            if (item == null || item.Data == null)
            {
                return;
            }
            if (isSave)
            {
                Engine.WriteSaveData(item.Data);
                item.Refresh(true);
            }
            else if (item.Data.IsSaved)
            {
                StartCoroutine(CoLoad(item));
            }
        }

        IEnumerator CoLoad(UtageUguiSaveLoadItem item)
        {
            mainGame.OpenLoadGame(item.Data);
            if (waitTimeOnLoad > 0)
            {
                yield return StartCoroutine(CoWaitOnLoad(item));
            }
            Close();
        }

        protected virtual IEnumerator CoWaitOnLoad(UtageUguiSaveLoadItem item)
        {
            float time = 0;
            while (time < waitTimeOnLoad)
            {
                time += Time.deltaTime;
                yield return null;
            }
        }

        protected virtual void Update()
        {
            if (InputUtil.IsInputGuiClose())
            {
                Back();
            }
        }
    }
}
