/*
 * Drives the look and sounds of one gallery button. Unity UI select, pointer, click and submit
 * events, plus polling of the mouse and of the button's flags, update isPointerOver and
 * isSelected, and RefreshVisual maps them to Normal, Highlight or Disable. Each state recolours
 * the background and thumbnail and starts or stops the blink tween and the scale coroutine.
 * Focus-target buttons take EventSystem selection on hover; other buttons become the static
 * exclusive hover owner and hand selection back on exit. Sounds prefer Inspector clips over
 * SeProfile and respect a static suppression counter, and most changes then refresh every
 * SelectableManager under the same root.
 */
using CommonLib.Animator;
using CommonLib.EventSystem;
using CommonLib.Profile;
using Live2D.Cubism.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utage;

namespace CommonLib.Manager
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    /// <summary>
    /// ギャラリーUGUIボタン用のビジュアル管理（NORMAL / HIGHLIGHT / DISABLE）
    /// + ハイライト中の点滅
    /// + Unscaled Timeベースのスケール拡縮
    /// + 決定音 / 選択音への対応
    /// + マウスホバー時の重複点滅 / 重複サウンド抑止
    /// -----------------------
    /// 基本方針
    /// -----------------------
    /// ・点滅は、Blink 用 Image に色付き Sprite を適用し、その Alpha を点滅させる。
    /// ・背景は色だけでなく Sprite も適用できる。
    /// ・Blink Image は背景Imageより上にあることが前提。
    /// ・自動取得できなくても、プロパティ欄から手動で上書きできる。
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class GalleryManager : MonoBehaviour,
        ISelectHandler,
        IDeselectHandler,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerClickHandler,
        ISubmitHandler
    {
        /// <summary>
        /// Read-only view of the Inspector focusTarget flag, which decides whether hovering moves
        /// EventSystem selection onto this button or only borrows exclusive hover.
        /// </summary>
        public bool IsFocusTarget => focusTarget;
        [Header("Profile")]
        [SerializeField] private GalleryProfile profile;
        /// <summary>
        /// Fallback sound source, read only when the matching Inspector clip is null; it also
        /// carries the playSeOn flags and the already-selected suppression flag that gate its
        /// clips.
        /// </summary>
        [SerializeField] private SeProfile seProfile;

        [Header("Animator")]
        [SerializeField] private bool blink = true;
        
        /// <summary>
        /// Hover highlighting switch; when false, mouse polling is skipped and hover alone never
        /// yields Highlight.
        /// </summary>
        private bool highlightOnPointer = true;
        /// <summary>
        /// Selection highlighting switch; IsHighlightActive ignores isSelected when this is false.
        /// </summary>
        private bool highlightOnSelected = true;

        [Header("SE Clips")]
        [SerializeField] private AudioClip clickSe;
        [SerializeField] private AudioClip highlightSe;
        /// <summary>
        /// Modes passed with the Inspector clips; clips taken from seProfile use the modes stored
        /// in seProfile instead.
        /// </summary>
        SoundPlayMode clickPlayMode;
        SoundPlayMode highlightPlayMode;

        [Header("Targets")]
        [SerializeField, Tooltip("背景に色・Spriteを適用する Image")]
        private Image bgImage;
        [SerializeField, Tooltip("CGサムネイル表示用 RawImage")]
        private RawImage thumbnail;
        [SerializeField, Tooltip("点滅用 Image。未指定時は bgImage を使用")]
        private Image blinkImage;
        [SerializeField, Tooltip("UtageUguiCgGalleryItem を自動取得したい場合は未指定でOK")]
        private UtageUguiCgGalleryItem cgGalleryItem;
        /// <summary>
        /// Found the same way as cgGalleryItem but never serialized, so it is always resolved at
        /// runtime and used only for the thumbnail visibility check.
        /// </summary>
        private UtageUguiSceneGalleryItem sceneGalleryItem;
        private Button button;
        /// <summary>
        /// Hover flag set by pointer events and by mouse polling; it is cleared whenever the button
        /// loses interactable, becomes inactive or hover is globally blocked.
        /// </summary>
        private bool isPointerOver;
        /// <summary>
        /// Mirror of whether EventSystem.current selects this object; it is resynced on most events
        /// and every unblocked frame rather than trusted between them.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// Handle of the looping alpha tween; StartBlink keeps an already playing one, and
        /// StopBlink kills it and clears the reference.
        /// </summary>
        private SimpleTween.Handle blinkTween;
        /// <summary>
        /// Pending one-frame deselect refresh; select, deselect and disable each stop it first, so
        /// at most one is in flight.
        /// </summary>
        private Coroutine deselectDelayCoroutine;

        /// <summary>
        /// The sprite blinkImage had before the blink sprite was swapped in; blinkSpriteApplied
        /// guards it so repeated StartBlink calls do not overwrite the original with the blink
        /// sprite.
        /// </summary>
        private Sprite blinkRestoreSprite;
        private bool blinkSpriteApplied;

        // -----------------------
        // Scale Animator 状態
        // -----------------------
        private RectTransform scaleTargetRect;
        /// <summary>
        /// localScale captured by SetupScaleAnimator; the loop multiplies it and every reset
        /// returns to it.
        /// </summary>
        private Vector3 scaleBase;
        private Coroutine scaleLoopCoroutine;
        private Coroutine scaleResetCoroutine;
        /// <summary>
        /// True only between a successful StartScaleAnimator and the next stop, which keeps
        /// repeated Highlight applications from starting a second loop.
        /// </summary>
        private bool scaleAnimating;
        [SerializeField]
        private bool scale;
        private const float ScaleMin = 1.0f;
        /// <summary>
        /// With these values the rect grows from 1.0 to 1.02 times scaleBase over 0.5 seconds and
        /// shrinks back over the next 0.5 seconds, a 1 second cycle.
        /// </summary>
        private const float ScaleMax = 1.02f;
        private const float ScaleHalfPeriodSeconds = 0.5f;
        private const bool ScaleUseUnscaledTime = true;
        /// <summary>
        /// Length of the smoothstep ease back to scaleBase when Highlight ends.
        /// </summary>
        private const float ScaleResetDurationSeconds = 0.12f;

        // -----------------------
        // Focus / Hover制御
        // -----------------------
        [Header("Focus")]
        [SerializeField] private bool focusTarget = true;
        /// <summary>
        /// When true, OnEnable opens a 0.15 unscaled-second window during which pointer enter does
        /// not move selection, so a pointer that is over the button when it appears does not take
        /// focus in that window.
        /// </summary>
        private bool suppressPointerFocusBrieflyOnEnable = true;
        private float pointerFocusSuppressDurationOnEnable = 0.15f;

        /// <summary>
        /// Selection recorded at pointer enter; non-focus targets try to restore it on exit, while
        /// focus targets only clear it.
        /// </summary>
        private GameObject previousSelectedObjectForHover;
        private bool hadSelectionToRestore;
        /// <summary>
        /// Snapshots of button.interactable and button.isActiveAndEnabled compared each Update to
        /// catch changes that arrive without any UI event.
        /// </summary>
        private bool lastInteractable;
        private bool lastActiveAndEnabled;
        /// <summary>
        /// Last mouse position seen by polling; polling does work only when the mouse has moved
        /// away from it.
        /// </summary>
        private Vector2 lastPointerScreenPosition;
        /// <summary>
        /// Unscaled time before which IsPointerFocusAllowed returns false; 0 means pointer focus is
        /// always allowed.
        /// </summary>
        private float pointerFocusSuppressUntilTime;

        // -----------------------
        // サウンド抑止制御
        // -----------------------
        private static int suppressAllSeCount;

        private static bool IsAllSeSuppressed => suppressAllSeCount > 0;

        /// <summary>
        /// Static: the non-focus-target button currently holding hover. While it is set, every
        /// other GalleryManager drops its own selected highlight, and whichever path clears it also
        /// ends SelectableManager hover suppression for that object.
        /// </summary>
        private static GalleryManager exclusiveHoverOwner;

        /// <summary>
        /// When true, UiHoverBlocker.IsSuppressed makes pointer enter, pointer exit and Update bail
        /// out after cancelling hover state.
        /// </summary>
        private bool useGlobalHoverBlocker = true;
        /// <summary>
        /// Controls whether a blocked hover also clears isPointerOver; with false the hover flag
        /// survives the block.
        /// </summary>
        private bool clearPointerStateWhileHoverBlocked = true;

        /// <summary>
        /// Independent switches for the click sound on pointer click and on submit.
        /// </summary>
        private bool playClickSeOnPointerClick = true;
        private bool playClickSeOnSubmit = true;
        /// <summary>
        /// Keeps SetBlinkVisible from deactivating the background object when blinkImage has fallen
        /// back to bgImage.
        /// </summary>
        private bool ignoreBlinkVisibilityIfSameAsBg = true;
        /// <summary>
        /// Frame of the latest pointer down, enter, exit or click; select and submit sounds are
        /// skipped in that same frame so one pointer action does not also play the keyboard-path
        /// sound.
        /// </summary>
        private int lastPointerInputFrame = -1;
        /// <summary>
        /// Starts at -1, which matches no VisualState, so the first RefreshVisual always applies a
        /// state even if force were false.
        /// </summary>
        private VisualState currentState = (VisualState)(-1);

        /// <summary>
        /// 全SE抑止を開始する。
        /// 例:
        /// コンテンツダイアログ表示中に GalleryManager のSEを止めたい場合に使う。
        /// </summary>
        public static void BeginSuppressAllSe()
        {
            // Each call must be matched by one EndSuppressAllSe, or every GalleryManager stays
            // silent.
            suppressAllSeCount++;
        }

        /// <summary>
        /// 全SE抑止を1段階解除する。
        /// </summary>
        public static void EndSuppressAllSe()
        {
            // Clamped at zero: an extra End cannot push the count negative, which would make a
            // later Begin fail to suppress anything.
            suppressAllSeCount = Mathf.Max(0, suppressAllSeCount - 1);
        }
        /// <summary>
        /// Caches references and the scale base, then snapshots selection, button flags and mouse
        /// position, so the first Update does not mistake the initial values for changes.
        /// </summary>
        private void Awake()
        {
            CacheComponents();
            SetupScaleAnimator();
            SyncSelectedStateFromEventSystem();
            CacheRuntimeState();
            CachePointerScreenPosition();
        }

        /// <summary>
        /// Runs the same caching as Awake and also applies the current state at once, so the button
        /// shows the right look as soon as the component is reset.
        /// </summary>
        private void Reset()
        {
            CacheComponents();
            SetupScaleAnimator();
            SyncSelectedStateFromEventSystem();
            CacheRuntimeState();
            CachePointerScreenPosition();
            RefreshVisual(true);
        }

        /// <summary>
        /// Hover and selection are cleared first; SyncSelectedStateFromEventSystem then sets
        /// isSelected again if the EventSystem already points at this object.
        /// </summary>
        private void OnEnable()
        {
            CacheComponents();
            SetupScaleAnimator();
            isPointerOver = false;
            isSelected = false;
            ClearHoverRestoreState();

            SyncSelectedStateFromEventSystem();
            CacheRuntimeState();
            CachePointerScreenPosition();

            // Example: enabled at unscaledTime 10.0 with the 0.15 duration, pointer enter refuses
            // to move selection until 10.15; Max guards against a negative duration.
            if (suppressPointerFocusBrieflyOnEnable)
            {
                pointerFocusSuppressUntilTime = Time.unscaledTime + Mathf.Max(0f, pointerFocusSuppressDurationOnEnable);
            }
            else
            {
                pointerFocusSuppressUntilTime = 0f;
            }

            // Scale and blink are reset before RefreshVisual, so a Highlight state restarts the
            // pulse from scaleBase with a freshly shown blink image.
            StopScaleAnimatorImmediate();
            SetBlinkVisible(false);
            RefreshVisual(true);
        }

        /// <summary>
        /// Coroutines stop on disable anyway, so the pending deselect refresh is stopped and its
        /// reference cleared to keep it from being stopped again later.
        /// </summary>
        private void OnDisable()
        {
            if (deselectDelayCoroutine != null)
            {
                StopCoroutine(deselectDelayCoroutine);
                deselectDelayCoroutine = null;
            }

            // Releasing exclusive ownership here matters: otherwise every other GalleryManager
            // would keep hiding its selected highlight and SelectableManager would keep
            // suppressing hover for this object.
            if (exclusiveHoverOwner == this)
            {
                exclusiveHoverOwner = null;
                SelectableManager.EndExternalHoverSuppress(gameObject);
                RefreshAllSelectableVisualsInRoot();
            }

            // Blink and scale are reset synchronously, because the eased scale reset is a
            // coroutine and cannot start on a disabled object.
            StopBlink();
            StopScaleAnimatorImmediate();
            isPointerOver = false;
            isSelected = false;
            ClearHoverRestoreState();
        }

        private void Update()
        {
            // Without a Button nothing here can be evaluated; CacheComponents is the only place
            // that assigns it.
            if (button == null)
            {
                return;
            }

            bool interactableChanged = lastInteractable != button.interactable;
            bool activeChanged = lastActiveAndEnabled != button.isActiveAndEnabled;

            // Catches interactable or active changes made by other code without any UI event, and
            // reapplies the state once per change.
            if (interactableChanged || activeChanged)
            {
                // Losing interactable drops hover and exclusive ownership, so the other buttons'
                // selected highlights come back.
                if (!button.interactable)
                {
                    isPointerOver = false;

                    if (exclusiveHoverOwner == this)
                    {
                        exclusiveHoverOwner = null;
                        SelectableManager.EndExternalHoverSuppress(gameObject);
                    }
                }

                CacheRuntimeState();
                SyncSelectedStateFromEventSystem();
                RefreshVisual(true);
            }

            // While the global blocker is on, no selection sync or polling happens; the hover
            // state is cancelled every frame instead.
            if (IsHoverBlocked())
            {
                CancelPointerHoverStateIfNeeded();
                return;
            }

            SyncSelectedStateFromEventSystem();

            // --------------------------------------------
            // EventSystem選択中の別UIへ正しくフォーカスが移動したら、
            // マウスホバー点滅は解除する。
            // --------------------------------------------
            if (focusTarget &&
                isPointerOver &&
                !isSelected &&
                EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject != null &&
                EventSystem.current.currentSelectedGameObject != gameObject)
            {
                // Focus has moved elsewhere through the EventSystem, so hover is dropped even
                // though the pointer may still be over this button.
                isPointerOver = false;
                ClearHoverRestoreState();
                RefreshVisual(true);

                // ここで他UIとの連動も張り直す
                RefreshAllSelectableVisualsInRoot();
            }

            // Runs after the event checks so hover can change from mouse movement alone, for
            // example when a popup appears under a still pointer and no enter event arrives.
            UpdateHoverStateByPointer();
        }

        /// <summary>
        /// A select on a button that is not interactable or not active is treated as not selected
        /// and plays no sound.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (deselectDelayCoroutine != null)
            {
                StopCoroutine(deselectDelayCoroutine);
                deselectDelayCoroutine = null;
            }

            if (button == null ||
                !button.interactable ||
                !button.isActiveAndEnabled)
            {
                isSelected = false;
                RefreshVisual(true);
                return;
            }

            isSelected = true;
            RefreshVisual(true);

            // ShouldPlaySelectSe refuses in the frame of pointer input, so selection caused by
            // StealFocusOnPointerEnter plays only the pointer-enter sound, not this one as well.
            if (ShouldPlaySelectSe())
            {
                TryPlaySelectSe();
            }
        }

        /// <summary>
        /// The refresh is deferred by a frame; when the object cannot run coroutines the selection
        /// is resynced immediately instead.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if (deselectDelayCoroutine != null)
            {
                StopCoroutine(deselectDelayCoroutine);
                deselectDelayCoroutine = null;
            }

            if (!CanStartUnityCoroutine())
            {
                SyncSelectedStateFromEventSystem();
                RefreshVisual(true);
                return;
            }

            deselectDelayCoroutine = StartCoroutine(CoDelayDeselectRefresh());
        }

        private System.Collections.IEnumerator CoDelayDeselectRefresh()
        {
            // EventSystem が次の Selectable へ切り替わるのを 1 フレーム待つ。
            // これにより、前ボタンが即座に通常状態へ戻る問題を防ぐ。
            yield return null;

            // Cleared before the refresh so later select, deselect or disable calls do not try to
            // stop a coroutine that has already finished.
            deselectDelayCoroutine = null;

            // isSelected is recomputed from the EventSystem, so if selection came back to this
            // button during the wait it keeps its Highlight.
            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only stamps the frame; a submit arriving in the same frame then plays no click
            // sound.
            lastPointerInputFrame = Time.frameCount;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover is not taken while blocked; any hover ownership or saved selection left from
            // before is released instead.
            if (IsHoverBlocked())
            {
                CancelPointerHoverStateIfNeeded();
                return;
            }

            // An enter on a non-interactable or inactive button clears hover and the saved
            // selection instead of highlighting.
            if (button == null ||
                !button.interactable ||
                !button.isActiveAndEnabled ||
                !gameObject.activeInHierarchy)
            {
                isPointerOver = false;
                ClearHoverRestoreState();
                RefreshVisual(true);
                return;
            }

            // Stamped before the focus change below, so the OnSelect it triggers in this frame
            // stays silent.
            lastPointerInputFrame = Time.frameCount;
            isPointerOver = true;

            // -------------------------------------------------
            // ハイライトSE判定用:
            // 「このフレームでポインター移動中フォーカスを奪う前」に
            // すでに EventSystem の currentSelected がこのオブジェクトなら
            // 通常ポインター移動による選択済み自身への hover として扱える。
            // -------------------------------------------------
            bool wasAlreadySelected =
                EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == gameObject;

            // Focus targets move EventSystem selection here unless the enable window is still
            // open; other buttons leave selection alone, record it for restore and claim exclusive
            // hover.
            if (focusTarget)
            {
                if (IsPointerFocusAllowed())
                {
                    StealFocusOnPointerEnter();
                }
            }
            else
            {
                exclusiveHoverOwner = this;
                CacheCurrentFocusForRestoreOnly();

                // Paired with EndExternalHoverSuppress on pointer exit, polling exit, disable,
                // loss of interactable and hover cancellation.
                SelectableManager.BeginExternalHoverSuppress(gameObject);
            }

            // Resynced after StealFocusOnPointerEnter, which may have changed the EventSystem
            // selection.
            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);

            // -------------------------------------------------
            // 重要:
            // ここで一瞬だけ他Selectableを見た目上も非選択化する。
            // 先に他Selectableを薄くし、その後このボタンをハイライトにすることで、
            // カクつきを抑えながら1ボタンが明るい状態を作る。
            // -------------------------------------------------
            RefreshAllSelectableVisualsInRoot();

            if (ShouldPlayPointerEnterSe())
            {
                TryPlayPointerEnterSe(wasAlreadySelected);
            }
        }

        /// <summary>
        /// Non-focus targets release exclusive hover and try to give selection back; focus targets
        /// keep the selection they took and only forget the saved one.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsHoverBlocked())
            {
                CancelPointerHoverStateIfNeeded();
                return;
            }
            lastPointerInputFrame = Time.frameCount;
            isPointerOver = false;

            if (!focusTarget)
            {
                if (exclusiveHoverOwner == this)
                {
                    exclusiveHoverOwner = null;
                }

                // Called whether or not this instance is still the exclusive owner.
                SelectableManager.EndExternalHoverSuppress(gameObject);
                RestoreFocusOnPointerExit();
            }
            else
            {
                ClearHoverRestoreState();
            }

            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);

            // Other controls are refreshed after this button's own visual so they can react to the
            // ended hover.
            RefreshAllSelectableVisualsInRoot();
        }

        /// <summary>
        /// pointerクリック時の決定SE。
        ///
        /// 処理順:
        /// 1. Inspector の clickSe が割り当て済みなら最優先
        /// 2. 未割り当てなら SeProfile.clickSe
        /// 3. クリックごとに必ず鳴らす（都度 PlaySe）
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Stamped before any early exit, so a submit in this frame stays silent even when this
            // click played nothing.
            lastPointerInputFrame = Time.frameCount;

            if (!playClickSeOnPointerClick)
            {
                return;
            }

            // Suppressed, non-interactable or inactive buttons play no click sound.
            if (!CanPlayInteractionSe())
            {
                return;
            }

            // Only clicks whose raycast lands on this object or one of its descendants play the
            // sound.
            if (!IsPointerClickOnSelf(eventData))
            {
                return;
            }

            // -------------------------------------------------
            // 決定SEはクリック単位で必ず鳴らす。
            // -------------------------------------------------
            if (clickSe != null)
            {
                PlaySe(clickSe, clickPlayMode);
                return;
            }

            // With no Inspector clip and no profile clip the click is silent.
            if (seProfile == null || seProfile.clickSe == null)
            {
                return;
            }

            PlaySe(seProfile.clickSe, seProfile.clickPlayMode);
        }

        /// <summary>
        /// キーボード/ゲームパッド確定用。
        /// OnPointerClick が来る場合は pointer 側へ寄せたいので、
        /// 今回フレームで pointer入力があった場合は鳴らさない。
        ///
        /// 処理順:
        /// 1. Inspector の clickSe が割り当て済みなら最優先
        /// 2. 未割り当てなら SeProfile.clickSe
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (!playClickSeOnSubmit)
            {
                return;
            }

            // Submit applies only to an active, interactable button while an EventSystem exists;
            // any failed check ends the handler quietly.
            if (button == null)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!button.isActiveAndEnabled || !button.interactable)
            {
                return;
            }

            if (EventSystem.current == null)
            {
                return;
            }

            // A pointer event was handled in this frame, so the pointer click path owns the sound.
            if (lastPointerInputFrame == Time.frameCount)
            {
                return;
            }

            if (!ShouldPlaySubmitSe())
            {
                return;
            }

            TryPlaySubmitSe();
        }

        /// <summary>
        /// 外部から状態を強制再評価したい場合に使う
        /// </summary>
        public void ForceRefresh()
        {
            // The runtime flags are cached first so the next Update does not see the same change
            // and refresh a second time.
            CacheRuntimeState();
            SyncSelectedStateFromEventSystem();
            RefreshVisual(true);
        }

        public void ForceClearPointerHover()
        {
            // Runs the hover-block cancellation and refreshes every SelectableManager in the root
            // even if nothing changed; this button's own look updates at its next RefreshVisual.
            CancelPointerHoverStateIfNeeded(true);
        }

        /// <summary>
        /// 参照キャッシュ
        /// </summary>
        private void CacheComponents()
        {
            // Only null references are filled, so Inspector assignments always win; the gallery
            // items are searched on this object first and then in children, including inactive
            // ones.
            if (button == null)
            {
                button = GetComponent<Button>();
            }

            if (bgImage == null)
            {
                bgImage = GetComponent<Image>();
            }

            if (cgGalleryItem == null)
            {
                cgGalleryItem = GetComponent<UtageUguiCgGalleryItem>();

                if (cgGalleryItem == null)
                {
                    cgGalleryItem = GetComponentInChildren<UtageUguiCgGalleryItem>(true);
                }
            }

            if (sceneGalleryItem == null)
            {
                sceneGalleryItem = GetComponent<UtageUguiSceneGalleryItem>();

                if (sceneGalleryItem == null)
                {
                    sceneGalleryItem = GetComponentInChildren<UtageUguiSceneGalleryItem>(true);
                }
            }

            // blinkImage falls back to bgImage only when blink is on; the alpha tween then fades
            // the background itself.
            if (blink)
            {
                if (blinkImage == null)
                {
                    blinkImage = bgImage;
                }
            }
        }

        private void SetupScaleAnimator()
        {
            // The scale target is always bgImage's RectTransform; with no bgImage the scale
            // animation stays off.
            scaleTargetRect = null;

            if (bgImage != null)
            {
                scaleTargetRect = bgImage.rectTransform;
                // Re-read on every call, so it must run while the rect is at rest; OnDisable's
                // immediate stop puts it back at rest before OnEnable calls this.
                scaleBase = scaleTargetRect.localScale;
            }
        }

        private void CacheRuntimeState()
        {
            if (button == null)
            {
                return;
            }

            lastInteractable = button.interactable;
            lastActiveAndEnabled = button.isActiveAndEnabled;
        }

        private void CachePointerScreenPosition()
        {
            // With no mouse device the position is zero; polling returns early in that case
            // anyway.
            lastPointerScreenPosition = Mouse.current != null
                ? Mouse.current.position.ReadValue()
                : Vector2.zero;
        }

        /// <summary>
        /// 現在EventSystemで選択されているオブジェクトに合わせて
        /// isSelected を同期する
        /// </summary>
        private void SyncSelectedStateFromEventSystem()
        {
            // No EventSystem means nothing can be selected.
            if (EventSystem.current == null)
            {
                isSelected = false;
                return;
            }

            isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
        }

        /// <summary>
        /// ポインター位置に応じてホバー状態を更新する
        /// - forceRefresh系のみで終わるとポップアップ表示直後は反応しないため必要
        /// - 実際のマウス移動を直接監視する
        /// </summary>
        private void UpdateHoverStateByPointer()
        {
            if (!highlightOnPointer)
            {
                return;
            }

            if (button == null)
            {
                return;
            }

            // When the button becomes unusable, any hover is dropped once and the other controls
            // are refreshed.
            if (!button.interactable ||
                !button.isActiveAndEnabled ||
                !gameObject.activeInHierarchy)
            {
                if (isPointerOver)
                {
                    isPointerOver = false;
                    RefreshVisual(true);
                    RefreshAllSelectableVisualsInRoot();
                }

                return;
            }

            if (Mouse.current == null)
            {
                return;
            }

            Vector2 currentPos = Mouse.current.position.ReadValue();

            // A squared distance of 0.0001 is a movement of 0.01 pixels; anything smaller counts
            // as no movement, so a still mouse never flips hover here.
            if ((currentPos - lastPointerScreenPosition).sqrMagnitude <= 0.0001f)
            {
                return;
            }

            lastPointerScreenPosition = currentPos;

            // A plain rectangle test on this object's RectTransform, not a raycast, so UI drawn on
            // top does not block hover detected here.
            bool currentlyOver = IsPointerCurrentlyOverThis(currentPos);

            // Only transitions do work; a polled enter only sets the flag and refreshes, without
            // taking focus or playing a sound as OnPointerEnter does.
            if (isPointerOver == currentlyOver)
            {
                return;
            }

            isPointerOver = currentlyOver;

            // A polled exit follows the same release and restore path as OnPointerExit.
            if (!currentlyOver)
            {
                if (!focusTarget)
                {
                    if (exclusiveHoverOwner == this)
                    {
                        exclusiveHoverOwner = null;
                    }

                    SelectableManager.EndExternalHoverSuppress(gameObject);
                    RestoreFocusOnPointerExit();
                }
                else
                {
                    ClearHoverRestoreState();
                }
            }

            RefreshVisual(true);
            RefreshAllSelectableVisualsInRoot();
        }

        private bool IsPointerCurrentlyOverThis(Vector2 screenPos)
        {
            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            RectTransform rectTransform = transform as RectTransform;
            if (rectTransform == null)
            {
                return false;
            }

            // Screen Space Overlay canvases need a null camera for RectangleContainsScreenPoint;
            // other render modes use the canvas's worldCamera.
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            Camera cam = null;

            if (parentCanvas != null && parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                cam = parentCanvas.worldCamera;
            }

            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPos, cam);
        }

        /// <summary>
        /// Highlight状態かどうか
        /// - 選択中なのに別ボタンへホバーした場合は、ホバー優先でハイライトにする
        /// </summary>
        private bool IsHighlightActive()
        {
            if (button == null)
            {
                return false;
            }

            if (!button.interactable)
            {
                return false;
            }

            if (!button.isActiveAndEnabled)
            {
                return false;
            }

            // Example: button A is selected while non-focus button B is hovered, so
            // exclusiveHoverOwner is B; A's selectedHighlight is forced off and only B lights up.
            bool pointerHighlight = highlightOnPointer && isPointerOver;
            bool selectedHighlight = highlightOnSelected && isSelected;

            // ---------------------------------------
            // 重要:
            // マウスExclusiveが有効なボタンがある場合、
            // そのボタン以外は自身の選択状態を見た目へ反映しない
            // ---------------------------------------
            if (exclusiveHoverOwner != null && exclusiveHoverOwner != this)
            {
                selectedHighlight = false;
            }

            // Either hover or selection is enough for Highlight, so hover wins over a selection
            // held by another button.
            return pointerHighlight || selectedHighlight;
        }

        /// <summary>
        /// Normal / Highlight / Disable を見た目へ反映する
        /// </summary>
        private void RefreshVisual(bool force)
        {
            // Without a Button no state can be chosen and the current look is left as it is.
            if (button == null)
            {
                return;
            }

            // Blocked hover is cleared here too, so no refresh path can show a hover highlight
            // while the blocker is on.
            if (IsHoverBlocked() && clearPointerStateWhileHoverBlocked && isPointerOver)
            {
                isPointerOver = false;
            }
            // Disable 時は視覚的にもすっきり無ホバーへ戻す
            if (!button.interactable)
            {
                isPointerOver = false;
            }

            VisualState nextState;

            // Disable wins over everything; an inactive but interactable button also counts as
            // disabled.
            if (!button.isActiveAndEnabled || !button.interactable)
            {
                nextState = VisualState.Disable;
            }
            else if (IsHighlightActive())
            {
                nextState = VisualState.Highlight;
            }
            else
            {
                nextState = VisualState.Normal;
            }

            // With force true the state is reapplied even when unchanged, which reasserts colours
            // and sprites.
            if (!force && nextState == currentState)
            {
                return;
            }

            ApplyState(nextState);
            currentState = nextState;
        }

        private void ApplyState(VisualState state)
        {
            // Each branch sets background, thumbnail, blink and scale completely, so the result
            // does not depend on the previous state.
            switch (state)
            {
                case VisualState.Normal:
                    // The background goes before the thumbnail because ApplyThumbnailVisual copies
                    // the new background RGB into a separate blinkImage.
                    ApplyBgVisual(GetNormalBg(), GetNormalBgSprite());
                    ApplyThumbnailVisual(GetNormalThumbnail());
                    StopBlink();
                    SetBlinkVisible(false);
                    StopScaleAnimator();
                    break;

                case VisualState.Highlight:
                    ApplyBgVisual(GetHighlightBg(), GetHighlightBgSprite());
                    ApplyThumbnailVisual(GetHighlightThumbnail());

                    // The blink image is shown before the tween starts so the first faded frame is
                    // visible.
                    if (blink)
                    {
                        SetBlinkVisible(true);
                        StartBlink();
                    }
                    else
                    {
                        StopBlink();
                        SetBlinkVisible(false);
                    }

                    // The scale pulse runs in Highlight whether or not blink is on.
                    StartScaleAnimator();
                    break;

                case VisualState.Disable:
                    ApplyBgVisual(GetDisableBg(), GetDisableBgSprite());
                    ApplyThumbnailVisual(GetDisableThumbnail());
                    StopBlink();
                    SetBlinkVisible(false);
                    StopScaleAnimator();
                    break;
            }
        }

        private void ApplyBgVisual(Color bgColor, Sprite bgSprite)
        {
            if (bgImage != null)
            {
                // The colour is always set; the sprite changes only when the profile supplies one,
                // so a null sprite keeps whatever sprite the Image already has.
                bgImage.color = bgColor;

                if (bgSprite != null && bgImage.sprite != bgSprite)
                {
                    bgImage.sprite = bgSprite;
                }
            }
        }

        private void ApplyThumbnailVisual(Color thumbnailColor)
        {
            if (thumbnail == null)
            {
                return;
            }

            // A hidden thumbnail is reset to white rather than tinted.
            if (IsThumbnailVisible())
            {
                thumbnail.color = thumbnailColor;
            }
            else
            {
                thumbnail.color = Color.white;
            }

            // Reached only when a thumbnail is assigned: a separate blinkImage takes the
            // background's RGB but keeps its own alpha, so a running tween continues with the new
            // state colour.
            if (blinkImage != null && blinkImage != bgImage)
            {
                Color c = blinkImage.color;

                c.r = bgImage != null ? bgImage.color.r : c.r;
                c.g = bgImage != null ? bgImage.color.g : c.g;
                c.b = bgImage != null ? bgImage.color.b : c.b;

                blinkImage.color = c;
            }
        }

        private bool IsThumbnailVisible()
        {
            if (thumbnail == null)
            {
                return false;
            }

            // Visible means active in the hierarchy, enabled, and the gallery item textures, where
            // present, also active.
            if (!thumbnail.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (!thumbnail.enabled)
            {
                return false;
            }

            if (cgGalleryItem != null &&
                cgGalleryItem.texture != null &&
                !cgGalleryItem.texture.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (sceneGalleryItem != null &&
                sceneGalleryItem.texture != null &&
                !sceneGalleryItem.texture.gameObject.activeInHierarchy)
            {
                return false;
            }

            return true;
        }

        private void SetBlinkVisible(bool visible)
        {
            // With blink off the image is always hidden.
            if (!blink)
            {
                visible = false;
            }

            if (blinkImage == null)
            {
                return;
            }

            // When blinkImage is the background, toggling its GameObject would hide the whole
            // button, so visibility is left alone.
            if (ignoreBlinkVisibilityIfSameAsBg && blinkImage == bgImage)
            {
                return;
            }

            // SetActive is called only on a real change.
            if (blinkImage.gameObject.activeSelf != visible)
            {
                blinkImage.gameObject.SetActive(visible);
            }
        }

        private void StartBlink()
        {
            // Returns without touching anything when blink is off or there is no blink image.
            if (!blink)
            {
                return;
            }

            if (blinkImage == null)
            {
                return;
            }

            // Reactivates a separate blink object even if SetBlinkVisible was not called first.
            if (ignoreBlinkVisibilityIfSameAsBg &&
                blinkImage != null &&
                blinkImage != bgImage &&
                !blinkImage.gameObject.activeSelf)
            {
                blinkImage.gameObject.SetActive(true);
            }

            // A tween that is already playing is kept, so repeated Highlight refreshes do not
            // restart the fade.
            if (blinkTween != null && blinkTween.IsPlaying)
            {
                return;
            }

            Sprite blinkSprite = GetBlinkSprite();

            if (blinkSprite != null)
            {
                // Only the first swap records the original sprite; later swaps would otherwise
                // record the blink sprite itself.
                if (!blinkSpriteApplied)
                {
                    blinkRestoreSprite = blinkImage.sprite;
                    blinkSpriteApplied = true;
                }

                blinkImage.sprite = blinkSprite;
            }

            // -------------------------------------------------
            // 重要:
            // 点滅開始時に必ず fromAlpha を適用してから Tween 開始する。
            // 停止時に alpha=1.0 へ戻しているため、
            // ここで初期alphaを入れないと点滅対象の Image が不透明に固定される。
            // -------------------------------------------------
            Color c = blinkImage.color;
            c.a = Mathf.Clamp01(GetBlinkFromAlpha());
            blinkImage.color = c;

            // Fades from the from alpha to the to alpha over GetBlinkDuration and back with Yoyo
            // looping; with no profile that is 0.15 down to 0.05 over 1 second each way.
            blinkTween = SimpleTween.FadeGraphic(
                this,
                blinkImage,
                Mathf.Clamp01(GetBlinkToAlpha()),
                GetBlinkDuration(),
                SimpleTween.SimpleTweenEase.InOutSine,
                true,
                0f,
                SimpleTween.SimpleTweenLoopType.Yoyo,
                -1,
                null
            );
        }

        private void StopBlink()
        {
            if (blinkTween != null)
            {
                // The tween is killed before the alpha reset so it cannot overwrite the reset on a
                // later frame.
                blinkTween.Kill(false);
                blinkTween = null;
            }

            // Full alpha is restored only on a separate blink image; a background used as blink
            // image keeps its faded alpha.
            if (blinkImage != null && blinkImage != bgImage)
            {
                Color c = blinkImage.color;
                c.a = 1.0f;
                blinkImage.color = c;
            }

            // The original sprite comes back only if the blink sprite is still shown; a sprite
            // placed by a state change is kept.
            if (blinkSpriteApplied && blinkImage != null)
            {
                // 状態切替で別のスプライトが入っていれば、それを残す
                if (blinkImage.sprite == GetBlinkSprite())
                {
                    blinkImage.sprite = blinkRestoreSprite;
                }
                blinkRestoreSprite = null;
                blinkSpriteApplied = false;
            }
        }

        private void StartScaleAnimator()
        {
            // Nothing starts when scale is off, there is no target, or a loop is already marked
            // running.
            if (!scale)
            {
                return;
            }

            if (scaleTargetRect == null)
            {
                return;
            }

            if (scaleAnimating)
            {
                return;
            }

            // On an inactive object no coroutine can start, so the rect snaps back to scaleBase
            // instead.
            if (!CanStartUnityCoroutine())
            {
                if (scaleTargetRect != null)
                {
                    scaleTargetRect.localScale = scaleBase;
                }

                scaleAnimating = false;
                return;
            }

            // A pending ease-back is stopped so it does not fight the new loop over localScale.
            if (scaleResetCoroutine != null)
            {
                StopCoroutine(scaleResetCoroutine);
                scaleResetCoroutine = null;
            }

            if (scaleLoopCoroutine == null)
            {
                scaleLoopCoroutine = StartCoroutine(CoScaleLoop());
            }

            scaleAnimating = true;
        }

        /// <summary>
        /// Stops the loop and eases back from wherever it left the rect, unless scale is off or
        /// coroutines cannot start, in which case it snaps.
        /// </summary>
        private void StopScaleAnimator()
        {
            if (scaleTargetRect == null)
            {
                scaleAnimating = false;
                return;
            }

            if (scaleLoopCoroutine != null)
            {
                StopCoroutine(scaleLoopCoroutine);
                scaleLoopCoroutine = null;
            }

            if (!scale)
            {
                scaleTargetRect.localScale = scaleBase;
                scaleAnimating = false;
                return;
            }

            if (!CanStartUnityCoroutine())
            {
                scaleTargetRect.localScale = scaleBase;
                scaleResetCoroutine = null;
                scaleAnimating = false;
                return;
            }

            // A previous ease-back is replaced, so two resets never run at once.
            if (scaleResetCoroutine != null)
            {
                StopCoroutine(scaleResetCoroutine);
            }

            scaleResetCoroutine = StartCoroutine(CoScaleReset());
            scaleAnimating = false;
        }

        /// <summary>
        /// Used on enable and disable, where no easing is wanted: both coroutines are stopped and
        /// the rect is set to scaleBase at once.
        /// </summary>
        private void StopScaleAnimatorImmediate()
        {
            if (scaleLoopCoroutine != null)
            {
                StopCoroutine(scaleLoopCoroutine);
                scaleLoopCoroutine = null;
            }

            if (scaleResetCoroutine != null)
            {
                StopCoroutine(scaleResetCoroutine);
                scaleResetCoroutine = null;
            }

            if (scaleTargetRect != null)
            {
                scaleTargetRect.localScale = scaleBase;
            }

            scaleAnimating = false;
        }

        private System.Collections.IEnumerator CoScaleLoop()
        {
            // The clamps keep the minimum positive, the maximum at least the minimum, and the half
            // period non-zero for the division below.
            float min = Mathf.Max(0.0001f, ScaleMin);
            float max = Mathf.Max(min, ScaleMax);
            float half = Mathf.Max(0.0001f, ScaleHalfPeriodSeconds);

            float t = 0f;

            while (true)
            {
                // Unscaled delta keeps the pulse running while Time.timeScale is 0.
                float dt = Time.unscaledDeltaTime;
                t += dt;

                // Trace: at t 0.25 u is 0.5 and the scale is 1.01; at t 0.75 PingPong(1.5, 1) is
                // again 0.5; at t 1.0 u is 0 and the rect is back at 1.0.
                float u = Mathf.PingPong(t / half, 1f);
                float scaleFactor = Mathf.Lerp(min, max, u);

                if (scaleTargetRect != null)
                {
                    scaleTargetRect.localScale = scaleBase * scaleFactor;
                }

                yield return null;
            }
        }

        private System.Collections.IEnumerator CoScaleReset()
        {
            if (scaleTargetRect == null)
            {
                scaleResetCoroutine = null;
                yield break;
            }

            // Starts from the current scale, so the ease-back is smooth from any point of the
            // pulse.
            Vector3 from = scaleTargetRect.localScale;
            float dur = Mathf.Max(0.0001f, ScaleResetDurationSeconds);
            float t = 0f;

            while (t < dur)
            {
                float dt = Time.unscaledDeltaTime;
                t += dt;

                float u = t / dur;
                // Smoothstep: at half time u is 0.5 and stays 0.5, but the ease starts and ends
                // slowly.
                u = u * u * (3f - 2f * u);

                if (scaleTargetRect != null)
                {
                    scaleTargetRect.localScale = Vector3.Lerp(from, scaleBase, u);
                }

                yield return null;
            }

            // The last step can overshoot dur, where smoothstep of u above 1 falls again (u 1.1
            // gives 0.968), so the exact base scale is set afterwards.
            if (scaleTargetRect != null)
            {
                scaleTargetRect.localScale = scaleBase;
            }

            scaleResetCoroutine = null;
        }

        private bool CanStartUnityCoroutine()
        {
            // StartCoroutine needs the object active in the hierarchy and this component enabled.
            return gameObject.activeInHierarchy && isActiveAndEnabled;
        }

        /// <summary>
        /// Common gate for every interaction sound: a usable, active button and no global
        /// suppression.
        /// </summary>
        private bool CanPlayInteractionSe()
        {
            if (button == null)
            {
                return false;
            }

            if (!button.isActiveAndEnabled)
            {
                return false;
            }

            if (!button.interactable)
            {
                return false;
            }

            if (!gameObject.activeInHierarchy)
            {
                return false;
            }

            if (IsAllSeSuppressed)
            {
                return false;
            }

            return true;
        }

        private bool IsPointerClickOnSelf(PointerEventData eventData)
        {
            if (eventData == null)
            {
                return false;
            }

            // The current raycast is preferred; the press raycast is the fallback when the pointer
            // no longer hovers anything.
            GameObject pressed = eventData.pointerCurrentRaycast.gameObject;

            if (pressed == null)
            {
                pressed = eventData.pointerPressRaycast.gameObject;
            }

            if (pressed == null)
            {
                return false;
            }

            // Children count, so clicks on child graphics such as the thumbnail still play the
            // sound.
            return
                pressed == gameObject ||
                pressed.transform.IsChildOf(transform);
        }

        private void PlaySe(AudioClip clip, SoundPlayMode mode)
        {
            if (clip == null)
            {
                return;
            }

            // Without a SoundManager instance the clip plays through AudioSource.PlayClipAtPoint
            // at the world origin, which ignores the play mode.
            SoundManager sound = SoundManager.GetInstance();

            if (sound != null)
            {
                sound.PlaySe(clip, clip.name, mode, false);
            }
            else
            {
                AudioSource.PlayClipAtPoint(clip, Vector3.zero);
            }
        }

        private bool ShouldPlayPointerEnterSe()
        {
            if (!CanPlayInteractionSe())
            {
                return false;
            }

            // An Inspector clip plays on enter regardless of seProfile.playSeOnPointerEnter; only
            // the profile clip needs that flag.
            if (highlightSe != null)
            {
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (!seProfile.playSeOnPointerEnter)
            {
                return false;
            }

            if (seProfile.highlightSe == null)
            {
                return false;
            }

            return true;
        }

        private bool ShouldPlaySelectSe()
        {
            if (!CanPlayInteractionSe())
            {
                return false;
            }

            // Selections made in a pointer input frame, such as hover-driven focus, are silent
            // here.
            if (lastPointerInputFrame == Time.frameCount)
            {
                return false;
            }

            if (highlightSe != null)
            {
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (!seProfile.playSeOnSelect)
            {
                return false;
            }

            if (seProfile.highlightSe == null)
            {
                return false;
            }

            return true;
        }

        private bool ShouldPlaySubmitSe()
        {
            if (!CanPlayInteractionSe())
            {
                return false;
            }

            // As with the other sounds, an Inspector clip bypasses the profile's playSeOnSubmit
            // flag.
            if (clickSe != null)
            {
                return true;
            }

            if (seProfile == null)
            {
                return false;
            }

            if (!seProfile.playSeOnSubmit)
            {
                return false;
            }

            if (seProfile.clickSe == null)
            {
                return false;
            }

            return true;
        }

        private void TryPlayPointerEnterSe(bool wasAlreadySelected)
        {
            if (!CanPlayInteractionSe())
            {
                return;
            }

            // The already-selected check applies to both clip sources, but only when seProfile
            // exists and enables it.
            if (highlightSe != null)
            {
                // -------------------------------------------------
                // 重要:
                // EventSystem.currentSelected がすでにこのボタンだった場合は抑止する。
                // 本当に別ボタンから移動して来た場合はスルーする。
                // -------------------------------------------------
                if (seProfile != null &&
                    seProfile.suppressPointerEnterSeIfAlreadySelected &&
                    wasAlreadySelected)
                {
                    return;
                }

                PlaySe(highlightSe, highlightPlayMode);
                return;
            }

            if (seProfile == null || seProfile.highlightSe == null)
            {
                return;
            }

            // -------------------------------------------------
            // 重要:
            // EventSystem.currentSelected がすでにこのボタンだった場合は抑止する。
            // 本当に別ボタンから移動して来た場合はスルーする。
            // -------------------------------------------------
            if (seProfile.suppressPointerEnterSeIfAlreadySelected && wasAlreadySelected)
            {
                return;
            }

            PlaySe(seProfile.highlightSe, seProfile.highlightPlayMode);
        }

        private void TryPlaySelectSe()
        {
            if (!CanPlayInteractionSe())
            {
                return;
            }

            // The Inspector clip wins; the profile clip is the fallback.
            if (highlightSe != null)
            {
                PlaySe(highlightSe, highlightPlayMode);
                return;
            }

            if (seProfile == null || seProfile.highlightSe == null)
            {
                return;
            }

            PlaySe(seProfile.highlightSe, seProfile.highlightPlayMode);
        }

        /// <summary>
        /// Returns whether a clip was handed to PlaySe.
        /// </summary>
        private bool TryPlaySubmitSe()
        {
            if (!CanPlayInteractionSe())
            {
                return false;
            }

            if (clickSe != null)
            {
                PlaySe(clickSe, clickPlayMode);
                return true;
            }

            if (seProfile == null || seProfile.clickSe == null)
            {
                return false;
            }

            PlaySe(seProfile.clickSe, seProfile.clickPlayMode);
            return true;
        }
        private bool IsPointerFocusAllowed()
        {
            // Compared against unscaled time, so the enable window also runs out while the game is
            // paused.
            return Time.unscaledTime >= pointerFocusSuppressUntilTime;
        }
        /// <summary>
        /// ホバー時にフォーカスを移す処理
        /// - 現在フォーカスがあるUIを退避
        /// - 現在ボタンへフォーカスを移す
        /// - EventSystem.SetSelectedGameObject と
        /// InputActionManager.ForceSetVisualSelectedObject を合わせて呼ぶ
        /// </summary>
        private void StealFocusOnPointerEnter()
        {
            // Repeats the usability checks, so focus is never moved onto a button that could not
            // be selected anyway.
            if (EventSystem.current == null)
            {
                return;
            }

            if (button == null || !button.interactable)
            {
                return;
            }

            if (!button.isActiveAndEnabled)
            {
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (!focusTarget)
            {
                return;
            }

            GameObject current = EventSystem.current.currentSelectedGameObject;

            // Recorded even when the selection is already this button; focus targets only clear it
            // again on exit.
            previousSelectedObjectForHover = current;
            hadSelectionToRestore = current != null;

            if (current != gameObject)
            {
                // SetSelectedGameObject sends deselect to the old object and select to this one,
                // which runs OnSelect in this same frame.
                EventSystem.current.SetSelectedGameObject(gameObject);

                // Searched among parents including inactive ones; when one is found it is told the
                // new visual selection, remembers this button and is refreshed.
                InputActionManager actionManager =
                    GetComponentInParent<InputActionManager>(true);

                if (actionManager != null)
                {
                    actionManager.ForceSetVisualSelectedObject(gameObject);
                    actionManager.RememberFocus(button);
                    actionManager.ForceRefresh();
                }
            }
        }

        /// <summary>
        /// Records the selection for a later restore without moving it.
        /// </summary>
        private void CacheCurrentFocusForRestoreOnly()
        {
            if (EventSystem.current == null)
            {
                return;
            }

            GameObject current = EventSystem.current.currentSelectedGameObject;

            previousSelectedObjectForHover = current;
            hadSelectionToRestore = current != null;
        }

        private void RestoreFocusOnPointerExit()
        {
            if (EventSystem.current == null)
            {
                ClearHoverRestoreState();
                return;
            }

            // Trace: if the selection is still this button or null, the saved object is restored;
            // if another control already took it, nothing is changed.
            GameObject current = EventSystem.current.currentSelectedGameObject;

            // すでにフォーカス移動済みなら再復元しない
            if (current != null && current != gameObject)
            {
                ClearHoverRestoreState();
                return;
            }

            if (!hadSelectionToRestore)
            {
                ClearHoverRestoreState();
                return;
            }

            // The saved object may have been disabled or hidden during the hover, so it is
            // validated first.
            GameObject restoreTarget = GetValidRestoreTarget(previousSelectedObjectForHover);
            if (restoreTarget == null)
            {
                ClearHoverRestoreState();
                return;
            }

            // The restored selection is pushed to the InputActionManager the same way
            // StealFocusOnPointerEnter pushes it.
            EventSystem.current.SetSelectedGameObject(restoreTarget);

            InputActionManager actionManager =
                GetComponentInParent<InputActionManager>(true);

            if (actionManager != null)
            {
                actionManager.ForceSetVisualSelectedObject(restoreTarget);

                Selectable restoreSelectable =
                    restoreTarget.GetComponent<Selectable>();

                if (restoreSelectable != null)
                {
                    actionManager.RememberFocus(restoreSelectable);
                }

                actionManager.ForceRefresh();
            }

            // The saved state is cleared on every exit path, so a second exit cannot restore
            // again.
            ClearHoverRestoreState();
        }

        private GameObject GetValidRestoreTarget(GameObject target)
        {
            if (target == null)
            {
                return null;
            }

            if (!target.activeInHierarchy)
            {
                return null;
            }

            // Objects without a Selectable are accepted as long as they are active.
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null)
            {
                if (!selectable.isActiveAndEnabled)
                {
                    return null;
                }

                if (!selectable.interactable)
                {
                    return null;
                }
            }

            return target;
        }

        private void ClearHoverRestoreState()
        {
            previousSelectedObjectForHover = null;
            hadSelectionToRestore = false;
        }

        private bool IsHoverBlocked()
        {
            // Both this flag and the shared UiHoverBlocker must be on for hover to count as
            // blocked.
            return useGlobalHoverBlocker && UiHoverBlocker.IsSuppressed;
        }

        /// <summary>
        /// Root visuals are refreshed only when something was actually released, unless
        /// forceRefresh is set; this button's own visual is not refreshed here.
        /// </summary>
        private void CancelPointerHoverStateIfNeeded(bool forceRefresh = false)
        {
            bool modified = false;

            if (clearPointerStateWhileHoverBlocked && isPointerOver)
            {
                isPointerOver = false;
                modified = true;
            }

            if (exclusiveHoverOwner == this)
            {
                exclusiveHoverOwner = null;
                SelectableManager.EndExternalHoverSuppress(gameObject);
                modified = true;
            }

            // Either half of the saved restore state counts as something to release.
            if (previousSelectedObjectForHover != null || hadSelectionToRestore)
            {
                ClearHoverRestoreState();
                modified = true;
            }

            if (forceRefresh || modified)
            {
                RefreshAllSelectableVisualsInRoot();
            }
        }

        private void RefreshAllSelectableVisualsInRoot()
        {
            Transform root = transform.root;
            if (root == null)
            {
                return;
            }

            // Includes inactive objects, so the cost of each call grows with the size of the whole
            // hierarchy under the root.
            SelectableManager[] managers = root.GetComponentsInChildren<SelectableManager>(true);

            for (int i = 0; i < managers.Length; i++)
            {
                SelectableManager manager = managers[i];
                if (manager == null)
                {
                    // Entries that come back null are skipped.
                    continue;
                }

                manager.ForceRefresh();
            }
        }

        /// <summary>
        /// Without a profile, Normal and Highlight share white, so only blink and scale tell them
        /// apart.
        /// </summary>
        private Color GetNormalBg()
        {
            if (profile != null)
            {
                return profile.NormalBg;
            }
            return Color.white;
        }

        private Color GetHighlightBg()
        {
            if (profile != null)
            {
                return profile.HighlightBg;
            }
            return Color.white;
        }

        /// <summary>
        /// Disabled buttons fall back to gray when there is no profile.
        /// </summary>
        private Color GetDisableBg()
        {
            if (profile != null)
            {
                return profile.DisableBg;
            }
            return Color.gray;
        }

        private Color GetNormalThumbnail()
        {
            if (profile != null)
            {
                return profile.NormalThumnail;
            }
            return Color.white;
        }

        private Color GetHighlightThumbnail()
        {
            if (profile != null)
            {
                return profile.HighlighThumnail;
            }
            return Color.white;
        }

        private Color GetDisableThumbnail()
        {
            if (profile != null)
            {
                return profile.DisableThumnail;
            }
            return Color.gray;
        }

        private Sprite GetNormalBgSprite()
        {
            if (profile != null)
            {
                return profile.NormalBgSprite;
            }
            return null;
        }

        private Sprite GetHighlightBgSprite()
        {
            if (profile != null)
            {
                return profile.HighlightBgSprite;
            }
            return null;
        }

        private Sprite GetDisableBgSprite()
        {
            if (profile != null)
            {
                return profile.DisableBgSprite;
            }
            return null;
        }

        /// <summary>
        /// Without a profile no blink sprite is swapped in and blinkImage keeps its own sprite.
        /// </summary>
        private Sprite GetBlinkSprite()
        {
            if (profile != null)
            {
                return profile.BlinkSprite;
            }
            return null;
        }

        /// <summary>
        /// The duration is passed straight to the tween for each direction of the fade.
        /// </summary>
        private float GetBlinkDuration()
        {
            if (profile != null)
            {
                return profile.BlinkDuration;
            }
            return 1f;
        }

        /// <summary>
        /// Clamped to 0 to 1 in StartBlink before use.
        /// </summary>
        private float GetBlinkFromAlpha()
        {
            if (profile != null)
            {
                return profile.BlinkFromAlpha;
            }
            return 0.15f;
        }

        private float GetBlinkToAlpha()
        {
            if (profile != null)
            {
                return profile.BlinkToAlpha;
            }
            return 0.05f;
        }

        /// <summary>
        /// currentState uses -1 outside this range to mean that no state has been applied yet.
        /// </summary>
        private enum VisualState
        {
            Normal = 0,
            Highlight = 1,
            Disable = 2,
        }
    }
}
