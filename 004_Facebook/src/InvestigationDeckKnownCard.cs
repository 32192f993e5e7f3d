/*
 * Shows a known deck card by setting its image sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvestigationDeckKnownCard : MonoBehaviour
{
    [SerializeField] Image image;
    
    public void SetSprite(Sprite sprite)
    {
        image.sprite = sprite;
    }
}
