/*
 * Plays a short burst of sparkle images that appear, spin around the Y axis, swell and fade, and
 * then hides the object. Play activates the object, resolves the sprite list through LoadSprites
 * and starts PlayRoutine. PlayRoutine places pooled Image children at random spots inside the
 * object's rect and animates them with unscaled time. EnsurePool creates the children, later plays
 * reuse them, and the pool only grows. When the burst ends, the routine clears playing and
 * deactivates the object, which is why Play re-activates it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// ClubLove 用のキラキラ(Y軸回転)エフェクト。
    /// スパークルが出て消えるだけの短いエフェクト。
    ///
    /// 表示する Sprite は Inspector の sparkleSprites 配列から直接設定する
    /// (SetSprites でも差し替え可/未設定時は spritesResourcePath の Resources
    /// パスをフォールバック)。形·色は画像そのものに任せる。
    /// </summary>
    public class ClubLovePointEffect : MonoBehaviour
    {
        [Header("Source")]

        [Tooltip("キラキラに使うスパークル画像(インスペクタで割り当て)。")]
        [SerializeField]
        private Sprite[] sparkleSprites;

        /// <summary>sparkleSprites 未設定時のみ使う Resources フォールバックパス(任意)。</summary>
        [Tooltip("sparkleSprites 未設定時のみ使う Resources フォールバックパス(任意)。")]
        [SerializeField]
        private string spritesResourcePath = "";

        [Header("Particle")]

        [Tooltip("一度に出すスパークルの数。")]
        [SerializeField]
        private int particleCount = 10;

        [Tooltip("各スパークルが出て消えるまでの時間(秒)。")]
        [SerializeField]
        private float particleLife = 0.5f;

        [Tooltip("各スパークルの開始タイミングのばらつき(秒)。0でバラつき無し。")]
        [SerializeField]
        private float maxStartDelay = 0.35f;

        [Tooltip("スパークルの高さサイズ(px, root基準)。X=最小 Y=最大。")]
        [SerializeField]
        private Vector2 sizeRange = new Vector2(16f, 34f);

        [Tooltip("散らばる範囲(root矩形に対する割合)。1で全体、0.8で少し内側。")]
        [SerializeField]
        private float spreadScale = 0.9f;

        [Header("Rotation")]

        [Tooltip("Y軸回転の速さ(度/秒)。X=最小 Y=最大。向きは各粒ランダム。")]
        [SerializeField]
        private Vector2 rotationSpeedRange = new Vector2(360f, 720f);

        private RectTransform rectTransform;
        private Sprite[] sprites;

        /// <summary>再生中のコルーチン(重複防止/OnDisable停止用)</summary>
        private Coroutine playing;

        /// <summary>生成済みスパークル(再利用プール)。</summary>
        private readonly List<RectTransform> pool = new List<RectTransform>();

        /// <summary>現在再生中か</summary>
        public bool IsPlaying => playing != null;

        private void Awake()
        {
            // The cast is null on a non-UI transform. Play retries it, and PlayRoutine then falls
            // back to a 100 by 100 area.
            rectTransform = transform as RectTransform;
            LoadSprites();
        }

        /// <summary>非表示になったら再生を止め、スパークルを隠す</summary>
        private void OnDisable()
        {
            // Stops a burst cut off by deactivation and hides every sparkle, so none stays frozen
            // on screen when the object is shown again.
            if (playing != null)
            {
                StopCoroutine(playing);
                playing = null;
            }

            for (int i = 0; i < pool.Count; i++)
            {
                if (pool[i] != null)
                {
                    pool[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>未ロードなら読み込む。sparkleSprites が設定されていればそれを優先する(割当がフォールバックより優先)。</summary>
        private void LoadSprites()
        {
            // A loaded list is kept. An empty Resources result leaves the list empty, so a later
            // call tries again.
            if (sprites != null && sprites.Length > 0)
            {
                return;
            }

            if (sparkleSprites != null && sparkleSprites.Length > 0)
            {
                sprites = sparkleSprites;
                return;
            }

            if (!string.IsNullOrEmpty(spritesResourcePath))
            {
                sprites = Resources.LoadAll<Sprite>(spritesResourcePath);
            }
        }

        /// <summary>割り当てを差し替える。
        /// 呼んだ時点で直接セットする。</summary>
        public void SetSprites(Sprite[] value)
        {
            if (value == null || value.Length == 0)
            {
                return;
            }

            // Both fields are set, so the cached list is replaced even if sprites were already
            // loaded. Null or empty input is ignored.
            sparkleSprites = value;
            sprites = value;
        }

        /// <summary>エフェクトを再生する(自身が非アクティブなら有効化してから再生する)。</summary>
        public void Play()
        {
            if (!gameObject.activeSelf)
            {
                // 再生終了時に自身を非アクティブにしているので、まず有効化する
                gameObject.SetActive(true);
            }

            if (rectTransform == null)
            {
                rectTransform = transform as RectTransform;
            }

            LoadSprites();
            if (sprites == null || sprites.Length == 0)
            {
                Debug.LogWarning("[ClubLovePointEffect] Resources('" + spritesResourcePath + "') からスパークル Sprite が見つかりません。");
                return;
            }

            // The object can still be inactive in the hierarchy when a parent is hidden, and no
            // coroutine can start then.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (playing != null)
            {
                // A new Play restarts the burst, and the new routine sets up every sparkle it uses
                // again.
                StopCoroutine(playing);
            }

            playing = StartCoroutine(PlayRoutine());
        }

        /// <summary>
        /// スパークル群を時間差・Y軸回転つきで再生する本体。
        /// 再生が終わったら自身を非アクティブにする。
        /// </summary>
        private IEnumerator PlayRoutine()
        {
            int count = Mathf.Max(1, particleCount);
            EnsurePool(count);

            // 散らばる範囲を root 矩形から求める。
            Canvas.ForceUpdateCanvases();
            Rect rootRect = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 100f, 100f);
            float rootWidth = rootRect.width > 1f ? rootRect.width : 100f;
            float rootHeight = rootRect.height > 1f ? rootRect.height : 100f;
            // Example: a 200 px wide rect with spreadScale 0.9 gives halfX 90, so sparkles land
            // between -90 and 90 from the center.
            float halfX = rootWidth * 0.5f * Mathf.Clamp01(spreadScale);
            float halfY = rootHeight * 0.5f * Mathf.Clamp01(spreadScale);

            float life = Mathf.Max(0.05f, particleLife);
            float delayMax = Mathf.Max(0f, maxStartDelay);
            // Min and Max accept a range entered in either order.
            float sizeMin = Mathf.Min(sizeRange.x, sizeRange.y);
            float sizeMax = Mathf.Max(sizeRange.x, sizeRange.y);
            float rotMin = Mathf.Min(rotationSpeedRange.x, rotationSpeedRange.y);
            float rotMax = Mathf.Max(rotationSpeedRange.x, rotationSpeedRange.y);

            float[] starts = new float[count];
            float[] rotSpeeds = new float[count];
            for (int i = 0; i < count; i++)
            {
                RectTransform rt = pool[i];
                Image img = rt.GetComponent<Image>();

                // 形·色は画像そのもの、配置位置·Y軸回転の向きは Random.Range だけ乗せる。
                Sprite sprite = sprites[Random.Range(0, sprites.Length)];
                img.sprite = sprite;
                float spriteAspect = 1f;
                if (sprite != null)
                {
                    // 横幅は画像の縦横比に合わせる。
                    if (sprite.rect.height > 0f)
                    {
                        // Example: a 64 by 32 sprite has aspect 2, so a height of 20 gives a 40 by
                        // 20 sparkle.
                        spriteAspect = sprite.rect.width / sprite.rect.height;
                    }
                }

                float h = Random.Range(sizeMin, sizeMax);
                rt.sizeDelta = new Vector2(h * spriteAspect, h);
                rt.anchoredPosition = new Vector2(Random.Range(-halfX, halfX), Random.Range(-halfY, halfY));
                rt.localEulerAngles = new Vector3(0f, Random.Range(0f, 360f), 0f);
                // Each sparkle starts at zero scale and zero alpha and stays invisible until its
                // start time passes.
                rt.localScale = Vector3.zero;
                SetAlpha(img, 0f);

                starts[i] = Random.Range(0f, delayMax);
                float rotMag = Random.Range(rotMin, rotMax);
                // The sign picks the spin direction, with equal odds either way.
                rotSpeeds[i] = Random.value < 0.5f ? -rotMag : rotMag;
                rt.gameObject.SetActive(true);
            }

            // Pool entries left over from a larger earlier burst are hidden.
            for (int i = count; i < pool.Count; i++)
            {
                pool[i].gameObject.SetActive(false);
            }

            float elapsed = 0f;
            // The loop runs for the longest possible delay plus one lifetime, such as 0.35 + 0.5 =
            // 0.85 s, so the latest sparkle can finish.
            float total = delayMax + life;
            while (elapsed < total)
            {
                float dt = Time.unscaledDeltaTime;
                elapsed += dt;

                for (int i = 0; i < count; i++)
                {
                    RectTransform rt = pool[i];
                    Image img = rt.GetComponent<Image>();
                    float local = elapsed - starts[i];
                    if (local < 0f)
                    {
                        continue;
                    }

                    // t runs from 0 to 1 over the sparkle's life. Once it reaches 1, the sparkle
                    // is held hidden.
                    float t = local / life;
                    if (t >= 1f)
                    {
                        rt.localScale = Vector3.zero;
                        SetAlpha(img, 0f);
                        continue;
                    }

                    // Y軸だけ回す。
                    Vector3 euler = rt.localEulerAngles;
                    euler.y += rotSpeeds[i] * dt;
                    rt.localEulerAngles = euler;

                    // s = sin(pi t) rises from 0 to 1 at mid-life and falls back to 0. For
                    // example, life 0.5 and 0.25 s in give t 0.5, so the sparkle is at full size
                    // and full opacity.
                    float s = Mathf.Sin(t * Mathf.PI);
                    rt.localScale = new Vector3(s, s, s);
                    SetAlpha(img, s);
                }

                yield return null;
            }

            for (int i = 0; i < pool.Count; i++)
            {
                pool[i].gameObject.SetActive(false);
            }

            // playing is cleared before deactivating, so the OnDisable triggered by the
            // deactivation finds no coroutine to stop.
            playing = null;
            gameObject.SetActive(false);
        }

        /// <summary>不足分のスパークルを作り自身の子として配置する(プールで使い回す)。</summary>
        private void EnsurePool(int count)
        {
            while (pool.Count < count)
            {
                GameObject item = new GameObject("Sparkle" + pool.Count, typeof(RectTransform), typeof(Image));
                RectTransform rt = item.GetComponent<RectTransform>();
                // Passing false keeps local values. The centered anchors and pivot make
                // anchoredPosition an offset from the root's center.
                rt.SetParent(rectTransform, false);
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                // Sparkles take no raycasts, so they never block clicks on the UI beneath them.
                item.GetComponent<Image>().raycastTarget = false;
                item.SetActive(false);
                pool.Add(rt);
            }
        }

        private static void SetAlpha(Graphic g, float a)
        {
            if (g == null)
            {
                return;
            }

            // Color is a struct, so it is copied, given the new alpha and assigned back. RGB is
            // left as it was.
            Color c = g.color;
            c.a = a;
            g.color = c;
        }
    }
}
