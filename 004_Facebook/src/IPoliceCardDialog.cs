/*
 * Contract for showing a card's detail from a blackboard Row, and hiding it.
 */
using UnityEngine;
using HardCore.Blackboard;

public interface IPoliceCardDialog
{
	void ShowDetail(Row cardInfo);
	void HideDetail();
}
