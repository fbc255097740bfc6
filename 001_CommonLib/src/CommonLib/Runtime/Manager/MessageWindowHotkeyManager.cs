/*
 * Mirrors one object's active state onto another every frame: the hotkey object is shown exactly
 * while rootChildren's own active flag is set, whatever its parents' state.
 */
using CommonLib.EventSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace CommonLib.Manager
{
    public class MessageWindowHotkeyManager:MonoBehaviour
    {
        [SerializeField]
        public GameObject rootChildren;
        [SerializeField]
        public GameObject hotkey;
        public void Update()
        {
            hotkey.gameObject.SetActive(rootChildren.activeSelf);
        }


    }
}
