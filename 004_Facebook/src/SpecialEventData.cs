/*
 * Holds the serialized settings for one special event and turns them into game queries, state
 * changes and scene objects. A static constructor collects every public static method of
 * Precinct.Helpers that takes a GameState and returns bool as a shared delegate list. IsActive
 * finds its helper in that list by IsActiveMethodName and caches it. GetLocation yields either a
 * fixed street name or one read from the "game" row. The punk-count methods read or change a
 * numeric field on that same row. CreateModel and CreateIcon instantiate the scene objects and
 * connect them to drag callbacks or incident data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using HardCore.Unity;

[Serializable]
public class SpecialEventData
{
    /// <header>Enums</header>

    #region Enums

    public enum LocationSetting
    {
        /// <summary>
        /// The LocationName holds the name of a street.
        /// </summary>
        Static,

        /// <summary>
        /// The LocationName holds the path name of a static data reference
        /// </summary>
        Dynamic
    }

    #endregion


    /// <header>Types & Delegates header</header>

    #region Delegates & Types

    public delegate bool IsSpecialDelegate(GameState state);

    #endregion


    /// <header>Public Members header</header>

    #region Public Members

    public bool ForceDirection = true;
    public string Title;
    public string EventLabel;
    public string IsActiveMethodName;
	/// <summary>
	/// Names a numeric field on the first "game" row; when null or empty, both punk-count methods
	/// skip the lookup and return null.
	/// </summary>
	public string PunkCountParam;
	public GameObject Model;
	public GameObject Icon;
	/// <summary>
	/// Static makes GetLocation return LocationName; Dynamic makes it follow the row reference
	/// named by LocationDBString.
	/// </summary>
	public LocationSetting LocationType;
    public string LocationName;
	public string LocationDBString;

    #endregion


    /// <header>Private Static Properties header</header>

    #region Private Static Members

    private static List<IsSpecialDelegate> sIsActiveDelegates;

    #endregion


    /// <header>Private Members header</header>

    #region Private Members

    private IsSpecialDelegate isActiveMethod;

    #endregion


    /// <header>Constructors header</header>

    #region Constructors

    static SpecialEventData()
    {
        sIsActiveDelegates = new List<IsSpecialDelegate>();

        // The filter keeps only methods whose exact signature is bool(GameState), so each
        // CreateDelegate call below binds a matching static method.
        var matchingMethods = typeof(Precinct.Helpers).GetMethods(BindingFlags.Static | BindingFlags.Public)
                                                      .Where((mi) => mi.ReturnType == typeof(bool) &&
                                                                     mi.GetParameters().Length == 1 &&
                                                                     mi.GetParameters()[0].ParameterType == typeof(GameState));

        foreach (var currMethod in matchingMethods)
        {
            var currDelegate = (IsSpecialDelegate) Delegate.CreateDelegate(typeof(IsSpecialDelegate), currMethod);
            sIsActiveDelegates.Add(currDelegate);
        }
    }

    #endregion


    /// <header>Public Properties header</header>

    #region Public Properties

    public static IEnumerable<IsSpecialDelegate> IsActiveDelegates
    {
        // The list is built once, when the type is first used, and is shared by every instance.
        get { return sIsActiveDelegates; }
    }
	
    #endregion


    /// <header>Public Methods header</header>

    #region Public Methods

    public string GetLocation(Database state)
    {
        switch (LocationType)
        {
            case LocationSetting.Static:
                return LocationName;

            case LocationSetting.Dynamic:
                // Reads the row reference named by LocationDBString from the first "game" row,
                // then takes that row's "name" text.
                var staticDataRecord = state["game"].First().Get<Row>(LocationDBString);
                var locationName = staticDataRecord != null ? staticDataRecord.Get<Text>("name") : null;
                if (locationName != null)
                {
                    return locationName;
                }
                // Dynamic returns null when the reference or its name is missing, whereas the
                // default branch below logs an error and falls through to an empty string.
                return null;

            default:
                HardCore.Debug.Error("Unhandled Location Type '" + LocationType + "'!");
                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// Looks up the static "eventCards" data by this event's Title and returns the first result.
    /// </summary>
    public Row GetEventCard(GameState state)
    {
		// Retrieve the event card definitions from the game
        return  state.staticData.data["eventCards"].Where("title", Title).First();
    }

    public bool IsActive(GameState state)
    {
    	// The helper must report true for the event to count as active.
    	bool expectedResult = true;
		
		// Cache this delegate since it doesn't change
		if (isActiveMethod == null)
		{
        	// A helper signature fixes the parameter list, so at most one helper can carry a given
        	// name. A name with no match leaves the cache null, so the search repeats on every
        	// call.
        	isActiveMethod = sIsActiveDelegates.Find((iad) => iad.Method.Name == this.IsActiveMethodName);
		}

        // Returns false when no helper matched IsActiveMethodName.
        return isActiveMethod != null && (isActiveMethod(state) == expectedResult);
    }

    public int? GetPunkCount(GameState gameState)
    {
        int? currPunkCount = null;

        if (!string.IsNullOrEmpty(this.PunkCountParam))
        {
            // Retrieve our current number of punks
            Row gameRow = gameState.state["game"].First();
            // The stored number is cast to float and truncated toward zero, so 2.7 becomes 2.
            currPunkCount = (int) (float) gameRow.Get<Number>(this.PunkCountParam);
        }

        return currPunkCount;
    }

    /// <summary>
    /// Writes the stored value plus adjust back to the row, then rereads it. For example, a stored
    /// 3 with adjust -1 writes 2 and returns 2; the result is not clamped.
    /// </summary>
    public int? AdjustPunkCount(GameState gameState, int adjust)
    {
        int? currPunkCount = null;

        if (!string.IsNullOrEmpty(this.PunkCountParam))
        {
            // Retrieve our current number of punks
            Row gameRow = gameState.state["game"].First();

            // Increment the punk count
            gameRow[this.PunkCountParam] = (float) gameRow.Get<Number>(this.PunkCountParam) + adjust;

            currPunkCount = (int) (float) gameRow.Get<Number>(this.PunkCountParam);
        }

        return currPunkCount;
    }

    public GameObject CreateModel(Transform parent, DraggableObject.OnClickDelegate specialSelected,
                                  DraggableObject.OnDroppedInBucketDelegate specialDroppedAtLocation)
    {
        GameObject resultModel = null;

        if (Model != null)
        {
            // The clone is renamed to Title and parented with worldPositionStays false, so it
            // keeps the prefab's local position, rotation and scale under parent.
            resultModel = GameObject.Instantiate(Model);
            resultModel.name = Title;
            resultModel.transform.SetParent(parent, false);

            DraggableObject draggableObject = resultModel.GetComponent<DraggableObject>();

            if (draggableObject != null)
            {
                if (specialSelected != null)
                {
                    // += adds to any handlers the cloned component already holds; null callbacks
                    // are skipped so nothing changes for them.
                    draggableObject.OnClick += specialSelected;
                }

                if (specialDroppedAtLocation != null)
                {
                    draggableObject.OnDroppedInBucket += specialDroppedAtLocation;
                }
            }
        }

        return resultModel;
    }

    public GameObject CreateIcon(GameState gameState, Transform parent, RepulsiveIconManager manager,
                                  GameObject targetObject, string street)
    {
        GameObject resultIcon = null;

        if (Icon != null)
        {
            // Icon only decides whether an icon is made; the object itself comes from the
            // manager's incidentPrefab placed at targetObject and street.
            resultIcon = manager.AddIconAt(manager.incidentPrefab, targetObject, street);
            resultIcon.name = this.Title;
            resultIcon.transform.SetParent(parent, false);

            var incidentIcon = resultIcon.GetComponent<IncidentIcon>();
            if(incidentIcon)
            {
               // An IncidentIcon on the result is set up with the game state and this event's card
               // row from GetEventCard.
               incidentIcon.Create(gameState, GetEventCard(gameState));
            }
            
        }

        // Null when Icon is unset.
        return resultIcon;
    }

    #endregion
}
