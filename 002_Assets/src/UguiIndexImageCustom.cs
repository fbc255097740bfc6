/*
 * Swaps an Image's sprite among per-index sets of normal, highlight, on and disabled sprites.
 * Index picks the set, and SetIndex clamps it to the list. ResolveVisualState then picks the
 * state, putting a linked Toggle's disabled and on states ahead of highlight, and GetSprite falls
 * back to the normal sprite when a state's own sprite is empty. Highlight comes from pointer hover
 * or from being the selected object in the EventSystem or a parent InputActionManager. Pointer and
 * toggle events apply changes at once, and Update re-applies every frame so selection changes that
 * raise no event are still shown.
 */
using System;
using System.Collections.Generic;
using CommonLib.EventSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UtageCustom
{
    /// <summary>
    /// Utage.UguiToggleGroupIndexed等に対応したインデックス対応画像
    /// 通常 / Highlight / On / Disabled が使える拡張版
    /// </summary>
    [AddComponentMenu("UtageCustom/Lib/UI/UguiIndexImageCustom")]
    [RequireComponent(typeof(Image))]
    [DisallowMultipleComponent]
    public class UguiIndexImageCustom :
        MonoBehaviour,
        IUguiIndex,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        // ============================================================
        // Inspector
        // ============================================================

        [Header("Sprite Sets")]
        [SerializeField]
        List<SpriteSet> sprites = new List<SpriteSet>();

        /// <summary>
        /// Filled from the same GameObject when left empty; without a Toggle, the Disabled and On
        /// states never apply.
        /// </summary>
        [Header("References")]
        [SerializeField]
        Toggle targetToggle;

        [SerializeField]
        CommonLib.Manager.ToggleManager toggleManager;

        /// <summary>
        /// Either highlight source can be switched off; with both off, only the Normal, On and
        /// Disabled sprites are shown.
        /// </summary>
        [Header("Options")]
        [SerializeField]
        bool useSelectedAsHighlight = true;

        [SerializeField]
        bool usePointerAsHighlight = true;

        /// <summary>
        /// When true, the sprite is set as soon as the component is enabled instead of waiting for
        /// the first Update.
        /// </summary>
        [SerializeField]
        bool applyOnEnable = true;

        // ============================================================
        // Runtime
        // ============================================================

        Image image;
        /// <summary>
        /// Set by pointer enter and exit and cleared in OnDisable, since a disabled component
        /// misses the exit event and the highlight would otherwise remain.
        /// </summary>
        bool isPointerOver;
        /// <summary>
        /// Tracks whether OnToggleChanged is attached, so each enable and disable cycle adds and
        /// removes it once.
        /// </summary>
        bool subscribed;

        /// <summary>
        /// The public setter is not clamped; an index outside the list leaves the current sprite in
        /// place.
        /// </summary>
        public int Index { get; set; }

        public Image Image
        {
            get
            {
                return this.GetComponentCache(ref image);
            }
        }

        public List<SpriteSet> Sprites
        {
            get { return sprites; }
        }

        // ============================================================
        // Unity
        // ============================================================

        private void OnDisable()
        {
            UnsubscribeToggleEvent();
            isPointerOver = false;
        }

        void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset, so the sprite
            // updates immediately there.
            CacheComponents();
            ApplyCurrentSprite();
        }

        void Awake()
        {
            CacheComponents();
        }

        void OnEnable()
        {
            CacheComponents();
            SubscribeToggleEvent();

            if (applyOnEnable)
            {
                ApplyCurrentSprite();
            }
        }

        void Update()
        {
            // The per-frame pass picks up selection changes from the EventSystem or
            // InputActionManager, which raise no callback here; the sprite is only assigned when
            // it differs.
            ApplyCurrentSprite();
        }

        // ============================================================
        // IUguiIndex
        // ============================================================

        public virtual void SetIndex(int index, int length)
        {
            // With 3 sets, 5 becomes 2 and -1 becomes 0. With no sets the upper bound is 0, and
            // ApplyCurrentSprite then exits because the list is empty.
            Index = Mathf.Clamp(
                index,
                0,
                Mathf.Max(0, sprites.Count - 1));

            ApplyCurrentSprite();
        }

        // ============================================================
        // Pointer Events
        // ============================================================

        public void OnPointerEnter(PointerEventData eventData)
        {
            isPointerOver = true;
            ApplyCurrentSprite();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerOver = false;
            ApplyCurrentSprite();
        }

        void OnToggleChanged(bool isOn)
        {
            ApplyCurrentSprite();
        }

        // ============================================================
        // Internal
        // ============================================================

        void CacheComponents()
        {
            if (image == null)
            {
                image = GetComponent<Image>();
            }

            if (targetToggle == null)
            {
                targetToggle = GetComponent<Toggle>();
            }

            if (toggleManager == null)
            {
                toggleManager = GetComponent<CommonLib.Manager.ToggleManager>();
            }
        }

        void SubscribeToggleEvent()
        {
            if (subscribed)
            {
                return;
            }

            if (targetToggle == null)
            {
                return;
            }

            // Removing before adding keeps a single subscription.
            targetToggle.onValueChanged.RemoveListener(OnToggleChanged);
            targetToggle.onValueChanged.AddListener(OnToggleChanged);

            subscribed = true;
        }

        void UnsubscribeToggleEvent()
        {
            if (!subscribed)
            {
                return;
            }

            // The flag is cleared even when the Toggle no longer exists, so a Toggle can be
            // subscribed again on the next enable.
            if (targetToggle != null)
            {
                targetToggle.onValueChanged.RemoveListener(OnToggleChanged);
            }

            subscribed = false;
        }

        void ApplyCurrentSprite()
        {
            if (Image == null)
            {
                return;
            }

            if (sprites == null ||
                sprites.Count == 0)
            {
                return;
            }

            if (Index < 0 ||
                Index >= sprites.Count)
            {
                return;
            }

            SpriteSet set = sprites[Index];

            if (set == null)
            {
                return;
            }

            VisualState visualState = ResolveVisualState();

            UnityEngine.Sprite resultSprite = GetSprite(set, visualState);

            // A null result, where both the state sprite and the normal sprite are empty, leaves
            // the current sprite unchanged.
            if (resultSprite != null &&
                Image.sprite != resultSprite)
            {
                Image.sprite = resultSprite;
            }
        }

        VisualState ResolveVisualState()
        {
            if (targetToggle != null)
            {
                // Both the interactable flag and IsInteractable are checked; IsInteractable also
                // respects parent CanvasGroups.
                if (!targetToggle.interactable ||
                    !targetToggle.IsInteractable())
                {
                    return VisualState.Disabled;
                }

                // The priority is Disabled, then On, then Highlight, then Normal, so an On toggle
                // under the pointer still shows its on sprite.
                if (targetToggle.isOn)
                {
                    return VisualState.On;
                }
            }

            if (IsHighlightActive())
            {
                return VisualState.Highlight;
            }

            return VisualState.Normal;
        }

        bool IsHighlightActive()
        {
            if (usePointerAsHighlight &&
                isPointerOver)
            {
                return true;
            }

            if (useSelectedAsHighlight &&
                IsSelectedNow())
            {
                return true;
            }

            return false;
        }

        bool IsSelectedNow()
        {
            if (EventSystem.current == null)
            {
                return false;
            }

            // ---- マウス操作 ----
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                return true;
            }

            // ---- New Input System対応 ----
            InputActionManager manager =
               GetComponentInParent<InputActionManager>(true);

            // The manager is looked up among the parents on every call, including inactive ones;
            // its VisualSelectedObject counts as selected even when the EventSystem selection is
            // elsewhere.
            if (manager != null)
            {
                if (manager.VisualSelectedObject == gameObject)
                {
                    return true;
                }
            }

            return false;
        }

        Sprite GetSprite(SpriteSet set, VisualState state)
        {
            switch (state)
            {
                // Each state falls back to normal when its own sprite is empty; for example,
                // Highlight with no highlight sprite shows normal.
                case VisualState.Disabled:
                    {
                        if (set.disabled != null)
                        {
                            return set.disabled;
                        }

                        if (set.normal != null)
                        {
                            return set.normal;
                        }

                        break;
                    }

                case VisualState.On:
                    {
                        if (set.on != null)
                        {
                            return set.on;
                        }

                        if (set.normal != null)
                        {
                            return set.normal;
                        }

                        break;
                    }

                case VisualState.Highlight:
                    {
                        if (set.highlight != null)
                        {
                            return set.highlight;
                        }

                        if (set.normal != null)
                        {
                            return set.normal;
                        }

                        break;
                    }

                default:
                    {
                        if (set.normal != null)
                        {
                            return set.normal;
                        }

                        break;
                    }
            }

            // Returning null tells ApplyCurrentSprite to keep the sprite already shown.
            return null;
        }

        // ============================================================
        // Types
        // ============================================================

        enum VisualState
        {
            Normal,
            Highlight,
            On,
            Disabled
        }

        [Serializable]
        public class SpriteSet
        {
            public Sprite normal;
            public Sprite highlight;
            public Sprite on;
            public Sprite disabled;
        }
    }
}
