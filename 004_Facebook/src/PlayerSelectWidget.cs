using UnityEngine;

/// <summary>
/// One group of polices on the choose-police screen, each in its home slot. A player takes at
/// most one police of a group; the home slot of the one taken is blacked out.
/// </summary>
public class PlayerSelectWidget : MonoBehaviour
{
	[SerializeField]
	private DraggablePlayerWidget[] draggables = new DraggablePlayerWidget[0];
	/// <summary>
	/// One per draggable, in the same order.
	/// </summary>
	[SerializeField]
	private GameObject[] blackoutObjects = new GameObject[0];

	public bool ContainsId(string policeId)
	{
		return GetDraggable(policeId) != null;
	}

	public DraggablePlayerWidget GetDraggable(string policeId)
	{
		return System.Array.Find(draggables, d => d.PoliceId == policeId);
	}

	public void ReturnDraggables()
	{
		foreach (DraggablePlayerWidget draggable in draggables)
		{
			draggable.ReturnToParent();
		}
	}

	public void TurnOnBlackoutObjects(string policeId)
	{
		for (int i = 0; i < draggables.Length; i++)
		{
			if (draggables[i].PoliceId == policeId)
			{
				blackoutObjects[i].SetActive(true);
			}
		}
	}

	public void TurnOffBlackoutObjects()
	{
		TurnOffBlackoutObjects(null);
	}

	/// <summary>
	/// Every blackout goes off but that of the police taken, which stays on.
	/// </summary>
	public void TurnOffBlackoutObjects(string takenPoliceId)
	{
		for (int i = 0; i < draggables.Length; i++)
		{
			blackoutObjects[i].SetActive(draggables[i].PoliceId == takenPoliceId);
		}
	}

	public void AllowDrag(bool allow)
	{
		foreach (DraggablePlayerWidget draggable in draggables)
		{
			draggable.AllowDrag(allow);
		}
	}
}
