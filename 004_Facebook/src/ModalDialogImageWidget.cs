/*
 * Exposes inspector-assigned references to a rect transform, a button and its label through
 * read-only properties; it sets nothing itself.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple widget for serializing reference data
/// </summary>
public class ModalDialogImageWidget : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_rectTransform;
    [SerializeField]
    private Button m_button;
    /// <summary>
    /// Resolves to the Unity UI label type, as this file declares no Text alias.
    /// </summary>
    [SerializeField]
    private Text m_buttonText;

    public RectTransform rectTransform
    {
        get { return m_rectTransform; }
    }

    public Button button
    {
        get { return m_button; }
    }

    public Text buttonText
    {
        get { return m_buttonText; }
    }
}
