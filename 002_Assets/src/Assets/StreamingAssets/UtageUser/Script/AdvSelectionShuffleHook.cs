/*
 * Shuffles the display order of the next choice list shown by the ADV engine's selection manager,
 * once per request. The static Instance lets scripts call RequestShuffleNext or
 * RequestShuffleNextSeed. Each call sets a one-shot flag that OnBeginShow consumes; Awake
 * registers OnBeginShow on the selection manager's OnBeginShow event. When it fires, text
 * selections are shuffled around entries that carry both X and Y, and sprite selections are
 * shuffled whole. Each list gets a fresh Random built from the current seed settings.
 */
using System;
using System.Collections.Generic;
using Utage;
using UtageExtensions;
using UnityEngine;
using UnityEngine.Events;

namespace UserScripts
{
    /// <summary>
    /// Seek用ミニゲーム：選択肢の表示順をシャッフル
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/ADV/SelectionShuffleHook")]
    public class AdvSelectionShuffleHook : MonoBehaviour
    {
        /// <summary>
        /// When false, every text selection is shuffled, including ones placed by coordinates.
        /// </summary>
        [Header("Safety")]
        [SerializeField]
        bool ignoreXYPositionedSelections = true; // X/Y指定（配置）要素はシャッフル除外

        [SerializeField] protected AdvEngine engine;
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        public static AdvSelectionShuffleHook Instance { get; private set; }

        bool shuffleNext = false;
        bool useSeed = false;
        int seed = 0;

        void Awake()
        {
            // A second hook destroys only this component, not its GameObject, and its own
            // OnDestroy then leaves Instance untouched.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }
            Instance = this;

            // Without an engine or selection manager no listener is added, so later requests set a
            // flag that nothing consumes.
            if (Engine == null || Engine.SelectionManager == null)
                return;

            Engine.SelectionManager.OnBeginShow.AddListener(OnBeginShow);
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;

            // Unregistering keeps a destroyed hook from being called on later choice displays.
            if (Engine != null && Engine.SelectionManager != null)
                Engine.SelectionManager.OnBeginShow.RemoveListener(OnBeginShow);
        }

        /// <summary>次の選択肢表示を1回だけシャッフル</summary>
        public void RequestShuffleNext()
        {
            shuffleNext = true;
            // Turns off any seed mode left by an earlier seeded request, so this shuffle is
            // unseeded.
            useSeed = false;
        }

        /// <summary>次の選択肢表示を1回だけシャッフル（seed固定で再現）</summary>
        public void RequestShuffleNextSeed(int seed)
        {
            // Seed mode stays on after use until RequestShuffleNext is called, so later plain
            // flags from this method reuse the stored seed.
            shuffleNext = true;
            useSeed = true;
            this.seed = seed;
        }

        void OnBeginShow(AdvSelectionManager manager)
        {
            // The flag is cleared before shuffling, so exactly one display is affected per
            // request.
            if (!shuffleNext)
                return;

            // 1回使ったら解除
            shuffleNext = false;

            // シャッフル（テキスト/スプライトの両方）
            ShuffleSelections(manager.Selections);
            // Sprite selections skip the X/Y filter; with a seed both lists draw from a Random
            // started on the same seed.
            ShuffleInPlace(manager.SpriteSelections);
        }

        void ShuffleSelections(List<AdvSelection> list)
        {
            if (list == null || list.Count <= 1)
                return;

            if (!ignoreXYPositionedSelections)
            {
                ShuffleInPlace(list);
                return;
            }

            // X/Y を持つ（=座標指定されている）要素は除外し、それ以外だけ入替対象にする
            var targetIndices = new List<int>();
            // Example: [A(x,y), B, C(x,y), D] gives indices [1, 3]; only B and D swap, so A and C
            // keep their slots. An entry with only X or only Y is still shuffled.
            for (int i = 0; i < list.Count; i++)
            {
                var s = list[i];
                bool hasXY = s.X.HasValue && s.Y.HasValue;
                if (!hasXY) targetIndices.Add(i);
            }

            if (targetIndices.Count <= 1)
                return;

            var tempList = new List<AdvSelection>(targetIndices.Count);
            foreach (var i in targetIndices) tempList.Add(list[i]);

            // tempList内をHook側の仕様でシャッフル（seed指定対応）
            ShuffleInPlace(tempList);

            // Writes the shuffled items back into the same free slots in index order.
            for (int k = 0; k < targetIndices.Count; k++)
                list[targetIndices[k]] = tempList[k];
        }

        void ShuffleInPlace<T>(IList<T> list)
        {
            if (list == null || list.Count <= 1)
                return;

            // A new Random per call; with a seed the same list length always gets the same
            // permutation, without one the runtime picks the seed.
            System.Random rng = useSeed ? new System.Random(seed) : new System.Random();

            // Fisher-Yates
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Next(i + 1) returns 0..i, so an item may stay put; for 3 items, i=2 picks from
                // 0..2, then i=1 from 0..1.
                int j = rng.Next(i + 1);
                var tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
