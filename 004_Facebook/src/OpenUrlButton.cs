/*
 * Opens the serialized URL with Application.OpenURL whenever a pointer click lands on this object;
 * the url property reads and replaces it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


// A simple button that opens a URL.
public class OpenUrlButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private string m_url = string.Empty;

    public string url
    {
        get { return m_url; }
        set { m_url = value; }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        Application.OpenURL(m_url);
    }
}
