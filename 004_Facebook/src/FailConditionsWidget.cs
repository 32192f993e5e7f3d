/*
 * Shows the crime-level track and the remaining-day counter read from the game row, and can
 * optionally animate a change.
 */
using UnityEngine;
using UnityEngine.UI;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;

public class FailConditionsWidget : MonoBehaviour
{
	[SerializeField]
	private CrimeLevelIndicator[] crimeIndicators;

	[SerializeField]
	private UnityEngine.UI.Text dayCountText;

	[SerializeField]
	private UnityEngine.UI.Text daysLeftText;

	private RectTweenScale dayScaleTween;

	public void Create(Row game)
	{
		int crime = (int)(float)game.Get<Number>("crime");
		SetCrimeLevel(crime, false);

		int date = (int)(float)game.Get<Number>("date");
		SetDate(date, false);
	}

	public bool IsCrimeLevelChanging
	{
		get
		{
			// True while any indicator is still running its activation.
			return System.Array.FindIndex(crimeIndicators, ci => ci.IsActivating) >= 0;
		}
	}

	/// <summary>
	/// Indicators below the level show as normal, the one at the level as active, and those above
	/// it are hidden. With five indicators and level 2, slots 0 and 1 are normal, slot 2 is active,
	/// and slots 3 and 4 are hidden.
	/// </summary>
	public void SetCrimeLevel(int crimeLevel, bool showHighlight)
	{
		for (int i = 0; i < crimeIndicators.Length; i++)
		{
			if (crimeLevel == i)
			{
				crimeIndicators[i].SetAsActive(showHighlight);
			}
			else if (crimeLevel > i)
			{
				crimeIndicators[i].SetAsNormal();
			}
			else
			{
				crimeIndicators[i].gameObject.SetActive(false);
			}
		}
	}

	public int GetDaysLeft(int date)
	{
		// The current date counts as a day left: with 10 total days, date 10 gives 1.
		int daysLeft = CreateGameValues.TotalDays - date + 1;
		return daysLeft;
	}

	public string GetDaysLeftString(int daysLeft, char separator)
	{
		// The word is singular only at exactly 1, so 1 gives DAY, separator, LEFT, while 0 or 3
		// give DAYS.
		return string.Format("DAY{0}{1}LEFT", daysLeft == 1 ? string.Empty : "S", separator);
	}

	public void SetDate(int date, bool showHighlight)
	{
		int daysLeft = GetDaysLeft(date);
		dayCountText.text = daysLeft.ToString();
		daysLeftText.text = GetDaysLeftString(daysLeft, '\n');

		if (showHighlight)
		{
			dayScaleTween = dayScaleTween ?? dayCountText.GetComponent<RectTweenScale>();
			dayScaleTween.ResetAndPlay(true);
		}
	}
}
