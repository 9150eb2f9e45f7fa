using UnityEngine.EventSystems;

/// <summary>
/// The bar of function buttons at the bottom of the game screen; it tracks whether the pointer
/// is over it, so building under the bar can be held back.
/// </summary>
public class UIFunctionPanel : ManualBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public bool isPointEnter;

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.isPointEnter = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isPointEnter = false;
	}

	protected override void _OnClose()
	{
		this.isPointEnter = false;
	}
}
