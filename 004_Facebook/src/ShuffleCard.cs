/*
 * Drives one card in the shuffle row. It holds the current-list and perspective numbers that the
 * shuffle scripts match on, and the sprite it shows after a flip. It also wraps the position and
 * scale tween components on the same object. Flip squeezes the card to zero width, swaps in the
 * flip sprite and grows the card back.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class ShuffleCard : MonoBehaviour
{
    [SerializeField]
    private Image cardImage = null;

    [SerializeField]
    private string flipAudioId = string.Empty;

    private RectTransform rectTransform = null;

    private RectTweenPosition positionTween = null;
    private RectTweenScale scaleTween = null;

    private Sprite flippedSprite = null;

    private int cachedSiblingIndex = 0;

    private int cachedCardIndex = 0;

    private int perspectiveIndex = 0;

    /// <summary>
    /// True while the shown sprite differs from the flip target, so SetSprites with two equal
    /// sprites makes it false.
    /// </summary>
    public bool NeedsToFlip
    {
        get { return cardImage.sprite != flippedSprite; }
    }

    public int CachedCardIndex
    {
        get { return cachedCardIndex; }
    }

    public int PerspectiveIndex
    {
        get { return perspectiveIndex; }
    }

    public RectTransform RectTransform
    {
        get
        {
            rectTransform = rectTransform ?? GetComponent<RectTransform>();

            return rectTransform;
        }
    }

    public void SetCachedCardIndex(int index)
    {
        cachedCardIndex = index;
    }

    public void SetPerspectiveIndex(int index)
    {
        perspectiveIndex = index;
    }

    public void SetSprites(Sprite currentSprite, Sprite flipSprite)
    {
        cardImage.sprite = currentSprite;
        flippedSprite = flipSprite;
    }

    public void Flip()
    {
        scaleTween = scaleTween ?? GetComponent<RectTweenScale>();

        StartCoroutine(FlipCoroutine());
    }

    public void TweenToPosition(Vector2 position, float duration)
    {
        rectTransform = rectTransform ?? GetComponent<RectTransform>();
        positionTween = positionTween ?? GetComponent<RectTweenPosition>();

        // Starts from the card's current position, so a call made mid-tween continues from where
        // the card is.
        positionTween.from = rectTransform.anchoredPosition;
        positionTween.to = position;
        positionTween.duration = duration;
        positionTween.ResetAndPlay(true);
    }

    public void SetSiblingIndex(int index)
    {
        SetSiblingIndex(index, 0f);
    }

    /// <summary>
    /// Keeps the index in cachedSiblingIndex, so a delayed by-name Invoke can apply it later.
    /// </summary>
    public void SetSiblingIndex(int index, float delay)
    {
        cachedSiblingIndex = index;

        if (delay > 0f)
        {
            Invoke("SetSiblingIndex", delay);
        }
        else
        {
            SetSiblingIndex();
        }
    }

    /// <summary>
    /// Uses the rectTransform field without fetching it, so TweenToPosition or the RectTransform
    /// property must have run first; the shuffle scripts call TweenToPosition in Create.
    /// </summary>
    private void SetSiblingIndex()
    {
        rectTransform.SetSiblingIndex(cachedSiblingIndex);
    }

    private IEnumerator FlipCoroutine()
    {
        scaleTween.from.x = 1f;
        scaleTween.to.x = 0f;
        scaleTween.ResetAndPlay(true);

        AudioController.Play(flipAudioId);

        // Waits while the scale tween component stays enabled, then swaps the sprite at zero
        // width.
        while (scaleTween.enabled)
        {
            yield return null;
        }

        cardImage.sprite = flippedSprite;

        scaleTween.from.x = 0f;
        scaleTween.to.x = 1f;
        scaleTween.ResetAndPlay(true);

        yield break;
    }
}
