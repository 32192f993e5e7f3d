/*
 * Scene component acting as the lookup table from game-state strings and numbers to UI assets
 * assigned in the Inspector. Character lookups use policeId, and each returns one sprite or card
 * from the first matching CharacterInfo. Other lookups search their own asset array by type,
 * title, id, index, or icon and count. Every array scan here returns the first match or null, so
 * duplicates after it are never reached. Event card backgrounds, special sprites and the memo or
 * incident checks are delegated to the single EventCardInfo.
 */
using UnityEngine;


public class UIAssetManager : MonoBehaviour {
    
    /// <summary>
    /// Searched by the six sprite getters and GetCharacterCard, always by policeId.
    /// </summary>
    [SerializeField]
    private CharacterInfo[] infoAssets;
    [SerializeField]
    private PoliceCardInfo[] policeCardAssets;
    [SerializeField]
    private PoliceCardIconInfo[] policeCardIconAssets;
    [SerializeField]
    private RewardChoice[] rewardChoices;
    [SerializeField]
    private UnknownCircumstance[] unknownCircumstances;
    [SerializeField]
    private EventCard[] eventCards;
    [SerializeField]
    private EventCardInfo eventCardInfo;
    [SerializeField]
    private InvestigationDeck[] investigationDecks;
    [SerializeField]
    private GangCard[] gangCards;

    /// <summary>
    /// Both texts come from the single EventCardInfo asset, which must be assigned for these
    /// properties and the event-card methods below to work.
    /// </summary>
    public string eventCardPenaltyText { get { return eventCardInfo.penaltyInfo; } }
    public string trafficCardText { get { return eventCardInfo.trafficInfo; } }

    /// <summary>
    /// The six sprite getters below share this scan and differ only in which CharacterInfo field
    /// they return; an unknown policeId yields null.
    /// </summary>
    public Sprite GetActivePlayerSprite (string policeId) {
        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.activePlayerSprite;
            }
        }
        return null;
    }

    public Sprite GetOtherPlayerSprite (string policeId) {
        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.otherPlayerSprite;
            }
        }
        return null;
    }

    public Sprite GetBobbleHeadSprite (string policeId) {
        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.bobbleHeadSprite;
            }
        }
        return null;
    }

    public Sprite GetYourBobbleHeadSprite (string policeId) {
        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.yourBobbleHeadSprite;
            }
        }
        return null;
    }

    public Sprite GetClickableBobbleHeadSprite (string policeId) {
        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.clickableBobbleHeadSprite;
            }
        }
        return null;
    }

    public Sprite GetDraggableBobbleHeadSprite (string policeId) {
        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.draggableBobbleHeadSprite;
            }
        }
        return null;
    }

    public CharacterCard GetCharacterCard (string policeId) {

        for (int i = 0; i < infoAssets.Length; i++) {
            var info = infoAssets [i];
            if (info.policeId == policeId) {
                return info.characterCard;
            }
        }
        return null;
    }

    public PoliceCardInfo GetPoliceCardInfo (string type) {
        for (int i = 0; i < policeCardAssets.Length; i++) {
            var info = policeCardAssets [i];
            if (info.type == type) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches icon and count together; if no asset holds that exact pair, for example a count
    /// larger than any configured one, the result is null.
    /// </summary>
    public Sprite GetPoliceCardIconSprite (string icon, int count) {
        for (int i = 0; i < policeCardIconAssets.Length; i++) {
            var info = policeCardIconAssets[i];
            if (info.Equals (icon , count)) {
                return info.sprite;
            }
        }
        return null;
    }

    public RewardChoice GetRewardChoice (string type) {
        for (int i = 0; i < rewardChoices.Length; i++) {
            var info = rewardChoices [i];
            if (info.type == type) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches each circumstance's single type string exactly.
    /// </summary>
    public UnknownCircumstance GetUnknownCircumstance (string type) {
        for (int i = 0; i < unknownCircumstances.Length; i++) {
            var info = unknownCircumstances [i];
            if (info.Equals (type)) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches when index appears in a circumstance's index list, so one asset can answer several
    /// indices; if lists overlap, the earlier asset in the array wins.
    /// </summary>
    public UnknownCircumstance GetUnknownCircumstance (int index) {
        for (int i = 0; i < unknownCircumstances.Length; i++) {
            var info = unknownCircumstances [i];
            if (info.Equals (index)) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares each card's index field, not its array position, so index 5 finds the card whose
    /// index is 5 wherever it sits in the array.
    /// </summary>
    public EventCard GetEventCard (int index) {
        for (int i = 0; i < eventCards.Length; i++) {
            var info = eventCards [i];
            if (info.index == index) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// color must be one of the BackgroundColor names as text; any other string returns null.
    /// </summary>
    public Sprite GetEventCardBackground (string color) {
        return eventCardInfo.GetBackgroundSprite (color);
    }

    /// <summary>
    /// Memorandum values are checked before incident values.
    /// </summary>
    public Sprite GetSpecialEventCardSprite (string type) {
        return eventCardInfo.GetSpecialBackgroundSprite (type);
    }

    /// <summary>
    /// Exact id match; an unknown id returns null.
    /// </summary>
    public InvestigationDeck GetInvestigationDeck (string id) {
        for (int i = 0; i < investigationDecks.Length; i++) {
            var info = investigationDecks [i];
            if (info.id == id) {
                return info;
            }
        }
        return null;
    }

    public GangCard GetGangCard (string title) {
        for (int i = 0; i < gangCards.Length; i++) {
            var card = gangCards [i];
            if (card.title == title) {
                return card;
            }
        }
        return null;
    }

    /// <summary>
    /// Both checks delegate to EventCardInfo's special value lists and return false for values
    /// found in neither list.
    /// </summary>
    public bool CardIsMemo (string special){ return eventCardInfo.CardIsMemo (special); }
    public bool CardIsIncident (string special){ return eventCardInfo.CardIsIncident (special); }
}
