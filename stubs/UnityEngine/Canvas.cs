// Stand-in for UnityEngine.Canvas and CanvasGroup (nothing is drawn; they hold what the scripts set).
namespace UnityEngine
{
    public partial class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public partial class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;

        public float alpha { get { return m_alpha; } set { m_alpha = Mathf.Clamp01(value); } }
    }
}
