// Stand-in for the TextMesh Pro library (TMPro): a text that prints whatever non-empty text it
// shows, with the simulated time, when it is set on a live text or the text becomes active. That
// is the screen.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        string textValue = "";
        public float fontSize = 36f;
        public string text
        {
            get => textValue;
            set
            {
                if (value == textValue) return;
                textValue = value;
                if (awoken && isActiveAndEnabled) Show();
            }
        }
        void OnEnable() => Show();
        void Show() { if (!string.IsNullOrEmpty(textValue)) Simulation.Print(gameObject.name + ": " + textValue.Replace("\n", " / ")); }
        public void SetText(string value) => text = value;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
