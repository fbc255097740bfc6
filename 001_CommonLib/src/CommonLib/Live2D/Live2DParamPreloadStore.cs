using System;
using System.Collections.Generic;
using Live2D.Cubism.Core;
using UnityEngine;

namespace CommonLib.Live2D
{
    /// <summary>
    /// SendMessage（PreloadLive2DParam / Live2DParam）で受けた Live2D パラメータを、キャラクター別（A/B/C…）に保持する。
    /// 保持した値は、次に Cubism モデルが生成された時に UtageSendMessageCustom の一括適用でモデルへ適用され、消費される。
    /// </summary>
    public static class Live2DParamPreloadStore
    {
        // キャラクターキー → (パラメータID → 値)
        private static readonly Dictionary<string, Dictionary<string, float>> store =
            new Dictionary<string, Dictionary<string, float>>(StringComparer.OrdinalIgnoreCase);

        // Set 時点で既に存在していたモデル（これ以外が「新しく生成されたモデル」）
        private static readonly HashSet<CubismModel> knownModels = new HashSet<CubismModel>();

        private static Watcher watcher;

        /// <summary>
        /// キャラクターの最新パラメータを保持する（同じIDは後の値で上書き）
        /// </summary>
        public static void Set(string characterKey, Dictionary<string, float> map)
        {
            // Empty keys or maps are ignored, so they never take a snapshot or start the watcher.
            if (string.IsNullOrEmpty(characterKey) || map == null || map.Count == 0)
            {
                return;
            }

            if (!store.TryGetValue(characterKey, out var current))
            {
                current = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
                store[characterKey] = current;
                // The first key stored into an empty store snapshots the models already in the
                // scene. Only models created after this point count as new and receive the values.
                if (store.Count == 1)
                {
                    SnapshotExistingModels();
                }
            }
            foreach (var kv in map)
            {
                // A later value for the same ID overwrites the earlier one. Both character keys
                // and IDs compare case-insensitively.
                current[kv.Key] = kv.Value;
            }

            EnsureWatcher();
        }

        /// <summary>
        /// すべて破棄する
        /// </summary>
        private static void Clear()
        {
            store.Clear();
            knownModels.Clear();
        }

        private static void SnapshotExistingModels()
        {
            knownModels.Clear();
            foreach (var m in FindModels())
            {
                knownModels.Add(m);
            }
        }

        private static CubismModel[] FindModels()
        {
            return UnityEngine.Object.FindObjectsByType<CubismModel>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                   ?? new CubismModel[0];
        }

        // 保持中は毎フレーム新しいモデルを探し、見つかったら適用して消費する
        private static void CheckNewModels()
        {
            if (store.Count == 0) return;

            bool foundNewModel = false;
            foreach (var m in FindModels())
            {
                if (m == null || knownModels.Contains(m)) continue;
                knownModels.Add(m);
                foundNewModel = true;
            }
            // On the first frame any new model appears, every stored map goes through the first
            // UtageSendMessageCustom found. The whole store is then cleared, even when no sender
            // exists.
            if (foundNewModel)
            {
                var sender = UnityEngine.Object.FindFirstObjectByType<UserScripts.UtageSendMessageCustom>();
                foreach (var map in store.Values)
                {
                    sender?.ApplyOnceToAllCubismModels(map);
                }
                Clear();
            }
        }

        private static void EnsureWatcher()
        {
            if (watcher != null) return;
            var go = new GameObject("[Live2DParamPreloadStore]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            watcher = go.AddComponent<Watcher>();
        }

        private class Watcher : MonoBehaviour
        {
            private void LateUpdate()
            {
                CheckNewModels();
            }

            private void OnDestroy()
            {
                // シーンごと破棄されたら保持内容も捨てる
                if (watcher == this)
                {
                    watcher = null;
                    Clear();
                }
            }
        }
    }
}
