/*
 * Shows the grey overlay exactly when the murderer is not bustable.
 */
using UnityEngine;

public class MainDialogMurderer : MonoBehaviour
{
	[SerializeField]
	private GameObject greyObject;

	public void SetBustable(bool state)
	{
		this.greyObject.SetActive(!state);
	}
}
