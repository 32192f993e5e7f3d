/*
 * Drives one punk entry in a bust dialog. It swaps the entry's sprite, shows whether the entry can
 * be busted through a highlight and a grey overlay, toggles a murderer label, marks the entry
 * busted, and turns its button on or off. SetBustable and AllowClick apply at once, or wait in a
 * coroutine on this component when the delay is positive. A click disables the button and then
 * asks the parent dialog to process its next queued event, so SetParent must be called before any
 * click.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
   
public class BustablePunkWidget : MonoBehaviour {
	[SerializeField] Sprite punkSprite;
	[SerializeField] Sprite gangSprite;
	[SerializeField] Image punkImage;
	[SerializeField] GameObject highlight;
	[SerializeField] GameObject greyObject;
	[SerializeField] GameObject murdererText;
    [SerializeField] GameObject bustedObject;
	[SerializeField] Button button;
	/// <summary>
	/// Set only through SetParent; OnClick dereferences it without a check.
	/// </summary>
	BustPunksDialog parentDialog;

    public BustablePunkWidget() : base() { }
        public void SetParent(BustPunksDialog dialog)
        {
            parentDialog = dialog;
        }

        public void SetBustable(bool state)
        {
            SetBustable(state, 0);
            }

            public void SetMurdererTextActive(bool state)
            {
                // The murderer label is optional, and Unity's null check skips it when unassigned.
                if (murdererText)
                {
                    murdererText.SetActive(state);
                }
            }

            public void SetSprite(bool isGang)
            {
                punkImage.sprite = isGang ? gangSprite : punkSprite;
            }

            public void SetBustable(bool state, float delay)
            {
                // Zero or negative delays apply at once; a delay of 0.5 waits half a second. A
                // pending delayed call is not cancelled, so it can overwrite a later immediate
                // call when it finishes.
                if (delay > 0)
                {
                    StartCoroutine(SetBustableCoroutine(state, delay));
                }
                else
                {
                    SetBustableInternal(state);
                }
            }


            public void SetAsBusted()
            {
                // Unlike SetBustableInternal, this hides both the highlight and the grey overlay
                // instead of keeping them opposite.
                bustedObject.SetActive(true);
                highlight.SetActive(false);
                greyObject.SetActive(false);

            }

            public void AllowClick(bool state)
            {
                AllowClick(state, 0);
            }

            public void AllowClick(bool state, float delay)
            {
                if (delay > 0)
                {
                    StartCoroutine(AllowClickCoroutine(state, delay));
                }
                else
                {
                    AllowClickInternal(state);
                }
            }

	public void OnClick()
	{
		// The button is disabled before dispatching, so a quick second click cannot advance the
		// dialog's queue twice.
		AllowClick(false);
		    parentDialog.ProcessNextEventInQueue();
	}

	IEnumerator SetBustableCoroutine(bool state, float delay)
	{
		yield return new WaitForSeconds(delay);

		SetBustableInternal(state);
		    yield break;
	}

	void SetBustableInternal(bool state)
	{
		highlight.SetActive(state);
		greyObject.SetActive(!state);
	}

	IEnumerator AllowClickCoroutine(bool state, float delay)
	{
		yield return new WaitForSeconds(delay);

		AllowClickInternal(state);
		    yield break;
	}

	void AllowClickInternal(bool state)
	{
		button.interactable = state;
	}
}
