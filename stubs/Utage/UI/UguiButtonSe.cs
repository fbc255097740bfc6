// Stand-in for Utage's UguiButtonSe: plays a sound effect when its button is clicked.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utage
{
    public class UguiButtonSe : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        public AudioClip clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!enabled || clicked == null)
            {
                return;
            }
            SoundManager soundManager = SoundManager.GetInstance();
            if (soundManager != null)
            {
                soundManager.PlaySe(clicked);
            }
        }
    }
}
