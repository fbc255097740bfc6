/*
 * Moves one RectTransform to the anchored position listed for a layout key, or back to its cached
 * default when no entry matches. The default is cached once, in Awake or on the first
 * ApplyPosition, whichever comes first, so it records the position before any layout has moved the
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UtageCustom
{
    /// <summary>
    /// レイアウトキー（View名）ごとに RectTransform の位置を切り替える対象
    /// キーに一致する設定が無いときは初期位置へ戻す
    /// </summary>
    public class SlgUiPositionTarget : MonoBehaviour
    {
        [System.Serializable]
        public class Entry
        {
            public string layoutKey = "";
            public Vector2 anchoredPosition = Vector2.zero;
        }

        [SerializeField]
        private RectTransform target;

        [SerializeField]
        private List<Entry> entries = new List<Entry>();

        private bool defaultCached;
        private Vector2 defaultPosition;

        private RectTransform Target
        {
            get
            {
                // With no target assigned, the object's own transform is used; the cast gives null
                // when that transform is not a RectTransform, and then nothing is moved.
                if (target == null)
                {
                    target = transform as RectTransform;
                }
                return target;
            }
        }

        private void Awake()
        {
            CacheDefault();
        }

        private void CacheDefault()
        {
            if (defaultCached || Target == null)
            {
                return;
            }

            defaultPosition = Target.anchoredPosition;
            defaultCached = true;
        }

        public void ApplyPosition(string layoutKey)
        {
            if (Target == null)
            {
                return;
            }

            CacheDefault();

            if (entries != null)
            {
                // The first entry whose key matches wins, and later entries with the same key are
                // ignored; keys compare exactly, case included.
                for (int i = 0; i < entries.Count; i++)
                {
                    Entry e = entries[i];
                    if (e != null && e.layoutKey == layoutKey)
                    {
                        Target.anchoredPosition = e.anchoredPosition;
                        return;
                    }
                }
            }

            // 未設定のキーは初期位置
            Target.anchoredPosition = defaultPosition;
        }
    }
}
