/*
 * Shows one investigation deck at a location and opens its detail popup on click. Create picks the
 * sprite from the full deck name and stores the part after the underscore, the location and a
 * display name. SetQuantity stores the count that is passed to the popup.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;

public class InvestigationDeckIcon : MonoBehaviour
{
    private int cachedQuantity;
    [SerializeField]
    public string displayName = string.Empty;
    private string cachedName;
    private string cachedLocation;

    public Sprite weaponIcon;
    public Sprite crimesceneIcon;
    public Sprite morgueIcon;
    public Sprite witnessIcon;
    public Sprite selectableWeaponIcon;
    public Sprite selectableCrimesceneIcon;
    public Sprite selectableMorgueIcon;
    public Sprite selectableWitnessIcon;

    public Sprite Tail;
    public Sprite SelectableTail;

    public void Create(string name, string location, string displayName)
    {
        cachedLocation = location;

        // For "investigationdeck_weapon" the split gives two parts, so cachedName becomes
        // "weapon". A name that does not split into exactly two parts leaves cachedName unchanged.
        string[] arg = name.Split(new[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (arg.Length == 2)
        {
            cachedName = arg[1];
        }

        SingleIcon icon = gameObject.GetComponent<SingleIcon>();
        // Names other than the four listed keep the current sprite.
        switch (name)
        {
            case "investigationdeck_weapon":
                icon.SetIconSprite(weaponIcon, selectableWeaponIcon);
                break;

            case "investigationdeck_crimescene":
                icon.SetIconSprite(crimesceneIcon, selectableCrimesceneIcon);
                break;

            case "investigationdeck_morgue":
                icon.SetIconSprite(morgueIcon, selectableMorgueIcon);
                break;

            case "investigationdeck_witness":
                icon.SetIconSprite(witnessIcon, selectableWitnessIcon);
                break;
        }
        icon.SetTailSprite(Tail, SelectableTail, "investigation");
        icon.SetNumberShown("Investigation");

        // Overwrites the serialized displayName set in the Inspector.
        this.displayName = displayName;
    }

    public void SetQuantity(int quantity)
    {
        cachedQuantity = quantity;
    }

    public void OnClick()
    {
        if (!UI.Instance.ModalOrAirSupportDialogIsActive)
        {
            UI.Instance.GameplayScreen.DetailPopupHandler.CreateInvestigationDeckPopup(cachedName, displayName, cachedLocation, cachedQuantity);
        }
    }
}
