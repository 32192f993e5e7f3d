/*
 * Shows an unknown deck card by setting its image sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvestigationDeckUnknownCard : MonoBehaviour
{
    [SerializeField] Image image;
    
    public void SetSprite(Sprite sprite)
    {
        image.sprite = sprite;
    }
}
