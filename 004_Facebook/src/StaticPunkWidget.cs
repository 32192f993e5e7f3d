/*
 * Shows the gang sprite in punkImage when SetSprite gets true, and the punk sprite otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using GaldaTec.RulesEngine;

public class StaticPunkWidget : MonoBehaviour {

  [SerializeField] private Sprite punkSprite;
  [SerializeField] private Sprite gangSprite;

  [SerializeField] private Image punkImage;

	public void SetSprite(bool isGang) {
    punkImage.sprite = isGang ? gangSprite : punkSprite;
  }
}
