using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Plays its sound through AudioController when clicked.
/// </summary>
public class AudioClipButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private string m_audioID = string.Empty;

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioController.Play(m_audioID);
    }
}
