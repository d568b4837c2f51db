/*
 * Reports a click with this button's ButtonID, so one handler can tell several rating buttons
 * apart.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class RatingButton : SimpleButton
{
	public int ButtonID;
	public event MouseIdHandler OnMouseClickedId;
	
	private void OnMouseDown()
	{
		if (OnMouseClickedId != null)
		{
			OnMouseClickedId(ButtonID);
		}
	}
}
