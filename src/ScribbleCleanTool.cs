using UnityEngine.Events;

// 擦除画布（画布类型为 Earaser）的涂抹工具，擦到 completeRate 后发 onCleanComplete（只发一次）
public class ScribbleCleanTool : ScribbleTool {
    public UnityEvent onCleanComplete;

    /// <summary>
    /// Forwards the base class completion to the listeners set in the inspector.
    /// </summary>
    protected override void OnComplete() {
        onCleanComplete.Invoke();
    }
}
