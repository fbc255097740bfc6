/*
 * Every frame for guardSeconds of unscaled time, the coroutine finds the first UtageUguiTitle in
 * the scene (inactive ones included) and deactivates its GameObject if active, then hides it once
 * more after the loop.
 */
using UnityEngine;
using Utage;

// 起動時にタイトル画面の表示を防ぐデバッグ用コンポーネント。
// テストプレイで毎回のスキップ操作を省くためのもので、ゲーム/演出には介入しない。
public class AdvDebugSkipTitle : MonoBehaviour
{
    // 起動後、この秒数の間はタイトルが開いても閉じ続ける
    [Tooltip("起動後、この秒数の間はタイトルが開いても閉じ続ける")]
    [SerializeField] private float guardSeconds = 6.0f;

    private System.Collections.IEnumerator Start()
    {
        float t = 0f;
        while (t < guardSeconds)
        {
            HideTitle();
            // Unscaled time keeps the guard counting even when Time.timeScale is zero; if
            // guardSeconds is zero or less, the loop is skipped and only the final hide runs.
            t += Time.unscaledDeltaTime;
            yield return null;
        }
        HideTitle();
    }

    private void HideTitle()
    {
        GameObject title = FindTitle();
        if (title != null && title.activeSelf)
        {
            title.SetActive(false);
        }
    }

    private static GameObject FindTitle()
    {
        UtageUguiTitle title = UnityEngine.Object.FindFirstObjectByType<UtageUguiTitle>(FindObjectsInactive.Include);
        return title != null ? title.gameObject : null;
    }
}
