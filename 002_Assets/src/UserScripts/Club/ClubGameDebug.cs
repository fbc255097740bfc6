#if UNITY_STANDALONE
using Utage;
#endif
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
#if UNITY_2017_2_OR_NEWER
using UnityEngine.Audio;
#endif
#pragma warning disable 1587

namespace UserScripts
{
    public class ClubGameDebug :MonoBehaviour
    {
    }
}
