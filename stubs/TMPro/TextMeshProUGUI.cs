// Stand-in for the TextMesh Pro library (TMPro): a text that prints whatever non-empty text it is
// given while its object is active, with the simulated time. That is the screen.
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
                if (!string.IsNullOrEmpty(value) && gameObject != null && !gameObject.isTemplate) Simulation.Print(gameObject.name + ": " + value.Replace("\n", " / "));
            }
        }
        public void SetText(string value) => text = value;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
