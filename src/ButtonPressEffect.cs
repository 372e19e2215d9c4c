/*
 * Relays Unity UI pointer down and up events on a GameObject to two assignable callbacks, which
 * the static AddButtonPressEffect helper attaches or reconfigures.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//
// 脚 本：ButtonPressEffect.cs
// 功 能：按钮按下效果
// 时 间：2015.7.7.11:08
//

public class ButtonPressEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	public System.Action  onPointerDown;
	public System.Action  onPointerUp;
	
	//按下性能
	public void OnPointerDown (PointerEventData eventData) {
		if (onPointerDown != null)
			onPointerDown();
	}
	
	public void OnPointerUp (PointerEventData eventData) {
		if (onPointerUp != null)
			onPointerUp();
	}
	
	/// <summary>
	/// Reuses an existing component instead of adding a second one and replaces both callbacks on
	/// every call, so passing null clears that callback; a null or destroyed GameObject returns
	/// null.
	/// </summary>
	public static ButtonPressEffect AddButtonPressEffect (GameObject theGO, System.Action onPointerDown, System.Action onPointerUp)
	{
		if (!theGO)
		{
			return null;
		}
		
		ButtonPressEffect theSC = theGO.GetComponent<ButtonPressEffect>();
		if (theSC == null)
		{
			theSC = theGO.AddComponent<ButtonPressEffect>();
		}
		
		theSC.onPointerDown = onPointerDown;
		theSC.onPointerUp	= onPointerUp;
		
		return theSC;
	}
}
