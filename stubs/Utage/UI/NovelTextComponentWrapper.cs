// Stand-in for Utage's NovelTextComponentWrapper: writes a string to a legacy Text or a TextMeshProUGUI.
using TMPro;
using UnityEngine.UI;

namespace Utage
{
    public static class NovelTextComponentWrapper
    {
        public static void SetText(Text text, TextMeshProUGUI textMeshPro, string str)
        {
            if (text != null)
            {
                text.text = str;
            }
            if (textMeshPro != null)
            {
                textMeshPro.text = str;
            }
        }
    }

    // Marker: the component shows its texts with TextMesh Pro.
    public interface IUsingTextMeshPro
    {
    }
}
