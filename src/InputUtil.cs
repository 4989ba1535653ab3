/// <summary>
/// 输入是否被 UI 占用（Loading 显示时为 true）
/// </summary>
public static class InputUtil
{
    public static bool isOnUI;

    /// <summary>
    /// Returns the flag as it was last set elsewhere; nothing here tests the pointer position.
    /// </summary>
    public static bool CheckMouseOnUI()
    {
        return isOnUI;
    }
}
