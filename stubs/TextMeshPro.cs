// Stand-ins for TextMeshPro (TMPro), a text renderer that here only keeps its text, and for
// I2 Localization (I2.Loc): no language data ships, so a term is given back as it is.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string _term)
        {
            return _term;
        }
    }
}
