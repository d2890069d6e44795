// Stand-in for Unity's UI, TextMesh Pro and ads packages: not the engine, only the members the game calls.
namespace UnityEngine
{
    public class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color;
    }
}

namespace UnityEngine.Advertisements
{
    // Nothing in the game calls the ads service; this only gives its namespace.
    public static class Advertisement { }
}
