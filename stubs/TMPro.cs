// Stand-in for TextMesh Pro, the host engine's text renderer, which is not rebuilt here. It holds
// the text and font size that src/ sets and measures text by its lines; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        /// <summary>
        /// Height of one line per unit of font size.
        /// </summary>
        const float LINE_HEIGHT = 0.12f;

        public string text = string.Empty;
        public float fontSize;

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        public Vector2 GetPreferredValues(string text)
        {
            return new Vector2(0, text.Split('\n').Length * fontSize * LINE_HEIGHT);
        }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            return GetPreferredValues(text);
        }
    }
}
