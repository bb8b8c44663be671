// Stand-in for TextMeshPro (TMPro): text components that keep their text and colour so they can be read back; nothing is drawn.
using UnityEngine.UI;

namespace TMPro {
    public class TMP_Text : MaskableGraphic {
        public string text = "";
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
