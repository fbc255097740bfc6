/*
 * A UI arrow that steps a SelectorManager back or forward when clicked, depending on its
 * ArrowType. While the pointer hovers over it, it can clear the EventSystem selection and remember
 * the object that was selected. On exit it puts that object back. A click does nothing until a
 * selector is assigned in the inspector or through Set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace CommonLib.Manager
{
    using EventSystem = UnityEngine.EventSystems.EventSystem;

    /// <summary>
    /// セレクターの矢印
    /// </summary>
    [DisallowMultipleComponent]
    public class SelectorArrow : MonoBehaviour, IPointerClickHandler,
    IPointerEnterHandler, IPointerExitHandler
    {

        //@Traning 選択肢のインデックスを増減する矢印の種類
        public enum ArrowType
        {
            Previous,
            Next,
        }

        //選択肢
        [SerializeField]
        
        private SelectorManager selector;

        //矢印の種類
        [SerializeField]
        private ArrowType arrowType;

        [Header("Hover Focus Suspend")]
        [SerializeField]
        private bool suspendCurrentFocusOnPointerEnter = true;
        [SerializeField]
        private bool restorePreviousFocusOnPointerExit = true;
        [SerializeField]
        private bool keepCurrentFocusAfterClick = true;

        private GameObject previousSelected;
        /// <summary>
        /// OnPointerExit acts only when this is true, so an exit without a suspending enter leaves
        /// the selection alone.
        /// </summary>
        private bool focusSuspendedByHover;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="selectorManager">選択肢</param>
        /// <param name="type">矢印の種類</param>
        public void Set(SelectorManager selectorManager, ArrowType type)
        {
            //初期化
            selector = selectorManager;
            arrowType = type;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!suspendCurrentFocusOnPointerEnter)
            {
                return;
            }
            if (EventSystem.current == null)
            {
                return;
            }
            // This is captured before the selection is cleared; if nothing was selected, it stays
            // null and nothing is restored on exit.
            previousSelected = EventSystem.current.currentSelectedGameObject;
            focusSuspendedByHover = true;
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!focusSuspendedByHover)
            {
                return;
            }
            if (!restorePreviousFocusOnPointerExit)
            {
                ClearHoverSuspendState();
                return;
            }

            // Restores only if the selection is still empty, so an object selected during the
            // hover is not overwritten, and only if the old object is still active.
            if (EventSystem.current != null
                && EventSystem.current.currentSelectedGameObject == null
                && previousSelected != null
                && previousSelected.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(previousSelected);
            }
            ClearHoverSuspendState();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            //初期化されていなければ何もしない
            if (selector == null)
            {
                return;
            }
            //@Traning １つ前のインデックスを設定
            if (arrowType == ArrowType.Previous)
            {
                selector.Previous();
            }
            //@Traning １つ次のインデックスを設定
            else
            {
                selector.Next();
            }
            // Clearing the state makes the later OnPointerExit return at its first check, so the
            // selection left by the click stays in place.
            if (keepCurrentFocusAfterClick)
            {
                ClearHoverSuspendState();
            }
        }

        private void ClearHoverSuspendState()
        {
            focusSuspendedByHover = false;
            previousSelected = null;
        }
    }

}
