/// <summary>
/// Spa 关卡的步骤清单弹窗（预制体 SpaCheckListPopup），由左侧清单按钮弹出，关闭按钮调用 Close
/// </summary>
public class CheckListPopup : BasePopUp
{
}
