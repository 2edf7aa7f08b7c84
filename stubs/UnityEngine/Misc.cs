// Stand-in for UnityEngine's CanvasGroup and TextMesh.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; }
    }
}
