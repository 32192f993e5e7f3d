/*
 * Shows the managed heap size reported by Profiler.usedHeapSize as a clickable button. Clicking it
 * toggles a list of object counts for each enabled type, and clicking a type opens a scrollable
 * list of that type's objects, with GameObjects shown as an expandable hierarchy. The per-type
 * snapshots in sTypeInfo are static, so every instance of the component shares them. A coroutine
 * refreshes one snapshot per tick, cycling through the enabled types and waiting refreshDelay
 * seconds between ticks. Each OnGUI pass records the areas it draws in occupiedRects, and
 * IScreenSpace.IsOccupied tests points against that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HardCore.Types;
using HardCore.Unity;
using HardCore.Unity.GUI;
using HardCore.Unity.MathExtensions;
using UnityEngine;

[AddComponentMenu("HardCore/Debug/Memory Display")]
public class HardCoreMemoryDisplay
	: MonoBehaviour,
	  IScreenSpace
{
	/// <summary>
	/// Bounds for MemoryWidth. The anchor, widths, heights and paddings all stay in the 0..1 range
	/// and pass through screenRect.Section before drawing.
	/// </summary>
	public const float WidthMin					= 0f;
	public const float WidthMax					= 1f;
	public const float MemoryWidthDefault		= 0.16f;
	
	/// <summary>
	/// These bounds are shared by MemoryLineHeight and ObjectsLineHeight.
	/// </summary>
	public const float LineHeightMin			= 0.01f;
	public const float LineHeightMax			= 0.1f;
	public const float LineHeightDefault		= 0.04f;
	
	public const float FontScaleMin				= 0.1f;
	public const float FontScaleMax				= 1f;
	public const float FontScaleDefault			= 0.75f;

	public const float ScrollBarWidthMin		= 0.01f;
	public const float ScrollBarWidthMax		= 0.1f;
	public const float ScrollBarWidthDefault	= 0.025f;

	public const float ObjectsTopPaddingDefault	= 0.02f;
	public const float ObjectsBtmPaddingDefault	= 0.02f;
	public const float ObjectsLftPaddingDefault	= 0.02f;
	public const float ObjectsRgtPaddingDefault	= 0.02f;

	/// <summary>
	/// The delay is in seconds, because RefreshTypeData passes refreshDelay to WaitForSeconds.
	/// </summary>
	public const float RefreshDelayMin			= 0f;
	public const float RefreshDelayMax			= 60f;
	public const float RefreshDelayDefault		= 1f;

	/// <summary>
	/// Subtracted from the scroll view's content width, in addition to the scroll bar width.
	/// </summary>
	const float ScrollBarPadding				= 0.002f;
	
	[SerializeField, HideInInspector]
	float							refreshDelay		= RefreshDelayDefault;
	
	/// <summary>
	/// Visibility flags stored at the same positions as Types. The list may be shorter than Types:
	/// the indexer reads a missing entry as false and pads the list with false when it needs to
	/// write.
	/// </summary>
	[SerializeField, HideInInspector]
	List<bool>						typeDisplay			= new List<bool>();
	
	[HideInInspector, SerializeField]
	bool							showFullDisplay;
	
	[SerializeField, HideInInspector]
	HardCore.Types.Justify			memoryJustify		= Justify.Bottom | Justify.Right;
	
	/// <summary>
	/// Corner point the memory block hangs from, with memoryJustify choosing the side it grows
	/// toward. The default (1,1) with Bottom|Right puts the block against the bottom-right corner.
	/// </summary>
	[SerializeField, HideInInspector]
	Vector2							memoryAnchor		= Vector2.one;
	
	[SerializeField, HideInInspector]
	float							memoryWidth			= MemoryWidthDefault;

	[HideInInspector, SerializeField]
	float							memoryLineHeight	= LineHeightDefault;
	
	[SerializeField, HideInInspector]
	float							memoryFontScale		= FontScaleDefault;

	[HideInInspector, SerializeField]
	float							objectsScrollBarWidth	= ScrollBarWidthDefault;
	
	[HideInInspector, SerializeField]
	float							objectsTopPadding		= ObjectsTopPaddingDefault;

	[SerializeField, HideInInspector]
	float							objectsBtmPadding		= ObjectsBtmPaddingDefault;

	[SerializeField, HideInInspector]
	float							objectsLftPadding		= ObjectsLftPaddingDefault;
	
	[SerializeField, HideInInspector]
	float							objectsRgtPadding		= ObjectsRgtPaddingDefault;
	
	[HideInInspector, SerializeField]
	float							objectsLineHeight		= LineHeightDefault;
	
	[HideInInspector, SerializeField]
	float							objectsFontScale	= FontScaleDefault; 
	
	/// <summary>
	/// Rebuilt from scratch on every OnGUI pass and emptied in OnDisable.
	/// </summary>
	private readonly List<Rect>		occupiedRects		= new List<Rect>();
	/// <summary>
	/// Index into sTypeInfo of the next type the coroutine will refresh. OnGUI draws that type's
	/// label in red.
	/// </summary>
	int								refreshTypeIndex	= 0;
	Vector2							objectsScrollPos	= Vector2.zero;
	/// <summary>
	/// Null when no object list is open. Otherwise it holds the type whose button was clicked last.
	/// </summary>
	TypeInfo						showDetailedTypeInfo;
	
	
	/// <summary>
	/// Snapshot of one object: its instance id, a copy of its name and a sequence number.
	/// Enumerating it yields only itself; GameObjectData also yields its expanded descendants.
	/// </summary>
	class ObjectData : IEnumerable<ObjectData>
	{
		readonly int			guid;
		readonly string			name;
		readonly int			index;

		/// <summary>
		/// index is the caller's running counter. Each object takes the current value and leaves
		/// the next value for the following object.
		/// </summary>
		public ObjectData(UnityEngine.Object obj, ref int index)
		{
			guid		= obj.GetInstanceID();
			name		= String.Copy(obj.name);
			this.index	= index++;
		}
		public int Guid
		{
			get { return guid; }
		}
		public string Name
		{
			get { return name; }
		}
		
		public virtual int Order
		{
			get { return index; }
		}
		public virtual string Text
		{
			get
			{
				string output = index + ": ";
				try
				{
					output += Name;
				}
				catch (MissingReferenceException)
				{
					output += "<Missing Reference>";
				}
				catch (NullReferenceException)
				{
					output += "<Null Reference>";
				}
				catch
				{
					output += "<Unknown>";
				}
				return output;
			}
		}
		public virtual Color Color
		{
			get { return Color.white; }
		}
		public virtual int TotalCount
		{
			get { return 1; }
		}
		public virtual int DisplayCount
		{
			get { return 1; }
		}
		public virtual bool IsExpanded
		{
			get { return false; }
			set {}
		}
		/// <summary>
		/// Yields the expanded nodes reachable through this node's enumeration. Enumeration only
		/// descends into expanded nodes, so an expanded node under a collapsed parent is not
		/// reported.
		/// </summary>
		public virtual IEnumerable<ObjectData> Expanded
		{
			get
			{
				foreach (ObjectData od in this)
				{
					if (od.IsExpanded)
						yield return od;
				}
			}
		}

		public virtual void Expand(int guid)
		{
		}

		public virtual IEnumerator<ObjectData> GetEnumerator()
		{
			yield return this;
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Builds the whole child subtree at construction. All nodes share one index counter, so
	/// numbering runs depth-first with each parent numbered before its children.
	/// </summary>
	class GameObjectData : ObjectData
	{
		#region Private Static Variables
		static Color sColorEnabled  = Color.white;
		static Color sColorDisabled = new Color(0.75f, 0.75f, 0.75f);
		static Color sColorHidden	= Color.grey;
		#endregion

		enum GameObjState
		{
			Enabled,
			Disabled,
			Hidden
		}
		
		readonly int							depth;
		readonly GameObjState					state;
		readonly List<GameObjectData>			children = new List<GameObjectData>();
		bool									expanded;
		
		public GameObjectData(GameObject go, ref int index, int depth)
			: base(go, ref index)
		{
			this.depth = depth;
			
			// hideFlags is tested first, so a hidden object is marked Hidden even when it is also
			// inactive.
			if (go.hideFlags != HideFlags.None)
			{
				state = GameObjState.Hidden;
			}
			else if (!go.activeInHierarchy)
			{
				state = GameObjState.Disabled;
			}
			else
			{
				state = GameObjState.Enabled;
			}

			foreach (Transform child in go.transform)
			{
				children.Add(new GameObjectData(child.gameObject, ref index, this.depth + 1));
			}
		}
		
		/// <summary>
		/// Groups rows by state (Enabled, then Disabled, then Hidden) and keeps index order within
		/// each group. For example, a disabled root with index 5 gets 1000005 and sorts after an
		/// enabled root with index 900.
		/// </summary>
		public override int Order
		{
			get { return base.Order + (int) state * 1000000; }
		}
		public override string Text
		{
			get
			{
				// Indents by two tabs per depth level and marks nodes with children using "»". A
				// depth-1 node with children and index 7 reads "\t\t»7: Name".
				return String.Format(
					"{0}{1}{2}",
					string.Join("", Enumerable.Repeat("\t\t", depth).ToArray()),
					children.Count > 0 ? "»" : "",
					base.Text);
			}
		}
		public override Color Color
		{
			get
			{
				switch (state)
				{
				case GameObjState.Disabled:	return sColorDisabled;
				case GameObjState.Hidden:	return sColorHidden;
				default:					return sColorEnabled;
				}
			}
		}
		/// <summary>
		/// Counts the whole subtree whether or not it is expanded. DisplayCount, below, counts only
		/// the rows currently visible.
		/// </summary>
		public override int TotalCount
		{
			get
			{
				int totalCount = base.TotalCount;
				children.ForEach(god => totalCount += god.TotalCount);
				return totalCount;
			}
		}
		/// <summary>
		/// Includes children only when this node is expanded. For example, a collapsed root with 10
		/// descendants gives 1, and once expanded (with collapsed children) it gives 11.
		/// </summary>
		public override int DisplayCount
		{
			get
			{
				int displayCount = base.DisplayCount;
				if (expanded)
				{
					children.ForEach(god => displayCount += god.DisplayCount);
				}
				return displayCount;
			}
		}
		public override bool IsExpanded
		{
			get { return expanded; }
			set { expanded = value; }
		}

		/// <summary>
		/// Expands the node whose id matches and stops there. Otherwise it passes the id on to
		/// every child, so an id matching nothing changes nothing.
		/// </summary>
		public override void Expand (int guid)
		{
			base.Expand(guid);
			if (guid == this.Guid)
			{
				this.IsExpanded = true;
			}
			else
			{
				children.ForEach(od => od.Expand(guid));
			}
		}

		/// <summary>
		/// Pre-order traversal: this node first, then each child's own traversal, but only while
		/// this node is expanded.
		/// </summary>
		public override IEnumerator<ObjectData> GetEnumerator()
		{
			IEnumerator<ObjectData> baseEnumerator = base.GetEnumerator();
			while (baseEnumerator.MoveNext())
			{
				yield return baseEnumerator.Current;
			}
			if (IsExpanded)
			{
				foreach (GameObjectData child in children)
				{
					foreach (GameObjectData innerChild in child)
						yield return innerChild;
				}
			}
		}
	}

	/// <summary>
	/// Objects of one type found by the last Refresh, together with the label shown on the type
	/// button.
	/// </summary>
	class TypeInfo : IEnumerable<ObjectData>
	{
		public readonly Type					Type;
		public readonly string					Label;
		public readonly List<ObjectData>		Objects = new List<ObjectData>();

		public TypeInfo(Type type, string label)
		{
			Type = type;
			Label = label;
		}

		public int TotalCount
		{
			get
			{
				int totalCount = 0;
				Objects.ForEach(od => totalCount += od.TotalCount);
				return totalCount;
			}
		}
		public int DisplayCount
		{
			get
			{
				int displayCount = 0;
				Objects.ForEach(od => displayCount += od.DisplayCount);
				return displayCount;
			}
		}

		/// <summary>
		/// Collects expanded ids before clearing, because repopulating builds fresh, collapsed
		/// nodes. Afterwards, expansion is restored by matching instance ids. Objects that no
		/// longer exist simply match nothing.
		/// </summary>
		public void Refresh()
		{
			// maintain expanded state
			List<int>				expand = new List<int>();
			foreach (ObjectData od in this)
			{
				expand.AddRange(od.Expanded.Select(o => o.Guid));
			}

			// repopulate
			Objects.Clear();

			// Row numbers start at 1 on every refresh.
			int index = 1;
			if (Type == typeof(GameObject))
			{
				// Only root GameObjects are collected here, because each GameObjectData adds its
				// descendants itself. The roots are then sorted by Order.
				Objects.AddRange(
					Resources.FindObjectsOfTypeAll(Type).Where(o => ((GameObject) o).transform.parent == null).Select(
						o =>
						(ObjectData) new GameObjectData((GameObject) o, ref index, 0)));
				Objects.Sort((od1, od2) => od1.Order - od2.Order);
			}
			else
			{
				// Other types form a flat list kept in the order FindObjectsOfTypeAll returns.
				// Transform derives from Component, so the COMP count includes the objects counted
				// under TR.
				Objects.AddRange(Resources.FindObjectsOfTypeAll(Type).Select(o => new ObjectData(o, ref index)));
			}

			// re-expand previously expanded objects.
			expand.ForEach(
				expGuid =>
				Objects.ForEach(od => od.Expand(expGuid)));
		}

		public virtual IEnumerator<ObjectData> GetEnumerator()
		{
			foreach (ObjectData od in Objects)
			{
				foreach (ObjectData inner in od)
					yield return inner;
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	#region Private Static Variables
	/// <summary>
	/// The order of this list is the display order. It also sets the positions used by Types and
	/// typeDisplay.
	/// </summary>
	static List<TypeInfo> sTypeInfo = new List<TypeInfo>
		{
			// order is important!  First on this list is displayed first in list
			// GO and TR at top, then C, M, TEX, MAT
			new TypeInfo(typeof (GameObject),		"GO\t\t\t"),
			new TypeInfo(typeof (Transform),		"TR\t\t\t\t"),
			new TypeInfo(typeof (Component),		"COMP\t\t"),
			new TypeInfo(typeof (Mesh),				"MESH\t\t"),
			new TypeInfo(typeof (Texture2D),		"TEX2\t\t"),
			new TypeInfo(typeof (Texture3D),		"TEX3\t\t"),
			new TypeInfo(typeof (Material),			"MAT\t\t\t"),
			new TypeInfo(typeof (Animation),		"ANM\t\t\t"),
			new TypeInfo(typeof (ParticleSystem),	"PS\t\t\t\t")
		};
	static List<Type>		sTypeList;
	/// <summary>
	/// Built once, on first use, from sTypeInfo in the same order, so a position in Types is also a
	/// position in sTypeInfo.
	/// </summary>
	public static List<Type> Types
	{
		get
		{
			if (sTypeList == null)
			{
				IEnumerable<Type> list = sTypeInfo.Select(ti => ti.Type);
				sTypeList = new List<Type>(list);
			}
			return sTypeList;
		}
	}
	#endregion

	public bool ShowFullDisplay
	{
		get { return showFullDisplay; }
		set { showFullDisplay = value; }
	}
	public float RefreshDelay
	{
		get { return refreshDelay; }
		set { refreshDelay = Mathf.Clamp(value, RefreshDelayMin, RefreshDelayMax); }
	}
	/// <summary>
	/// Reads or writes a type's visibility flag. A null type throws ArgumentNullException, and a
	/// type not in Types throws ArgumentException.
	/// </summary>
	public bool this[Type type]
	{
		get
		{
			if (type == null) throw new ArgumentNullException("type");

			int index = Types.IndexOf(type);
			if (index < 0)
			{
				throw new ArgumentException(
					String.Format(
						"Type '{0}' is not a valid display type ({1})",
						type.FullName,
						String.Join(",", Types.Select(t => t.FullName).ToArray())));
			}
			return index < typeDisplay.Count
					   ? typeDisplay[index]
					   : false;
		}
		set
		{
			if (type == null) throw new ArgumentNullException("type");

			// Writes only on a change. Setting false for an entry that is already missing
			// therefore leaves the list unchanged.
			if (value != this[type])
			{
				int index = Types.IndexOf(type);
				if (index < 0)
				{
					throw new ArgumentException(
						String.Format(
							"Type '{0}' is not a valid display type ({1})",
							type.FullName,
							String.Join(",", Types.Select(t => t.FullName).ToArray())));
				}

				if (typeDisplay.Count <= index)
				{
					// Pads up to and including index. For example, with Count 2 and index 5, four
					// false entries are added, covering positions 2 through 5.
					int count = index - typeDisplay.Count + 1;
					typeDisplay.AddRange(Enumerable.Repeat(false, count));
				}
				typeDisplay[index] = value;
			}
		}
	}
	public HardCore.Types.Justify MemoryJustify
	{
		get { return memoryJustify; }
		set { memoryJustify = value; }
	}
	public Vector2 MemoryCorner
	{
		get { return memoryAnchor; }
		set
		{
			if (value != MemoryCorner)
			{
				// Each coordinate is clamped to 0..1 separately.
				memoryAnchor = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
			}
		}
	}
	public float MemoryWidth
	{
		get { return memoryWidth; }
		set { memoryWidth = Mathf.Clamp(value, WidthMin, WidthMax); }
	}

	public float MemoryLineHeight
	{
		get { return memoryLineHeight; }
		set { memoryLineHeight = Mathf.Clamp(value, LineHeightMin, LineHeightMax); }
	}

	public float MemoryFontScale
	{
		get { return memoryFontScale; }
		set { memoryFontScale = Mathf.Clamp(value, FontScaleMin, FontScaleMax); }
	}

	public float ObjectsScrollBarWidth
	{
		get { return objectsScrollBarWidth; }
		set { objectsScrollBarWidth = Mathf.Clamp(value, ScrollBarWidthMin, ScrollBarWidthMax); }
	}
	public float ObjectsTopPadding
	{
		get { return objectsTopPadding; }
		// Each padding is clamped against the current value of its opposite. This keeps top plus
		// bottom, and left plus right, at or below 1, so the list's height and width never go
		// negative.
		set { objectsTopPadding = Mathf.Clamp(value, 0f, 1f - ObjectsBtmPadding); }
	}
	public float ObjectsBtmPadding
	{
		get { return objectsBtmPadding; }
		set { objectsBtmPadding = Mathf.Clamp(value, 0f, 1f - ObjectsTopPadding); }
	}
	public float ObjectsLftPadding
	{
		get { return objectsLftPadding; }
		set { objectsLftPadding = Mathf.Clamp(value, 0f, 1f - ObjectsRgtPadding); }
	}
	public float ObjectsRgtPadding
	{
		get { return objectsRgtPadding; }
		set { objectsRgtPadding = Mathf.Clamp(value, 0f, 1f - ObjectsLftPadding); }
	}

	public float ObjectsLineHeight
	{
		get { return objectsLineHeight; }
		set { objectsLineHeight = Mathf.Clamp(value, LineHeightMin, LineHeightMax); }
	}
	public float ObjectsFontScale
	{
		get { return objectsFontScale; }
		set { objectsFontScale = Mathf.Clamp(value, FontScaleMin, FontScaleMax); }
	}

	public IEnumerable<Rect> OccupiedRects
	{
		get { return occupiedRects; }
	}
	/// <summary>
	/// True when pos falls inside any area drawn during the most recent OnGUI pass.
	/// </summary>
	bool IScreenSpace.IsOccupied(Vector2 pos)
	{
		return occupiedRects.Any(r => r.Contains(pos));
	}

	/// <summary>
	/// Unity calls Reset when the component is added or reset in the editor, so every type starts
	/// visible.
	/// </summary>
	void Reset()
	{
		// default to all displayed
		Types.ForEach(t => this[t] = true);
	}
	void Start()
	{
		// Fills every snapshot once, so counts are available before the coroutine has cycled
		// through all the types.
		sTypeInfo.ForEach(ti => ti.Refresh());
	}
	void OnEnable()
	{
		// Started by name so that OnDisable can stop it by the same name.
		StartCoroutine("RefreshTypeData");
	}
	void OnDisable()
	{
		StopCoroutine("RefreshTypeData");
		occupiedRects.Clear();
	}
	/// <summary>
	/// A local copy of the flag is taken so that a click during this pass changes the field without
	/// changing the layout already being drawn. The new state shows on the next pass.
	/// </summary>
	void OnGUI()
	{
		// ReSharper disable ImplicitlyCapturedClosure
		bool showFullDisplay = ShowFullDisplay;

		// repaint occupied rect list
		occupiedRects.Clear();

		// calc display height
		int lineCount = 1 + (showFullDisplay ? Types.Count(t => this[t]) : 0);
		// Example: with full display on and all 9 types enabled, there are 10 lines, giving 10 ×
		// 0.04 = 0.4.
		float displayHeight = lineCount * memoryLineHeight;
		
		// full screen
		Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);

		// calc memory button rect
		Rect memoryRect = new Rect(
			memoryJustify.IsLeft() ? memoryAnchor.x : memoryAnchor.x - memoryWidth,
			memoryJustify.IsTop() ? memoryAnchor.y : memoryAnchor.y - displayHeight,
			memoryWidth,
			memoryLineHeight);

		// calc rect for full detail
		Rect displayRect = new Rect(memoryRect)
		                   	{
		                   		height = displayHeight
		                   	};
		// add to occupied region list
		occupiedRects.Add(screenRect.Section(displayRect));

		// memory display button
		string label = String.Format("{0:000.00} MB", (Profiler.usedHeapSize / (1024.0 * 1024.0)));
		if (
			GUI.Button(
				screenRect.Section(memoryRect),
				label,
				GUI.skin.textField.StyleWithFontSize(memoryLineHeight, memoryFontScale)))
		{
			this.showFullDisplay = !this.showFullDisplay;
		}

		// advance percentage down for button height;
		memoryRect.y += memoryLineHeight;

		// display type data
		if (showFullDisplay)
		{
			foreach (TypeInfo ti in sTypeInfo)
			{
				if (this[ti.Type])
				{
					// draw type buttons
					string content = ti.Label + ti.TotalCount;

					// Red text marks the type the coroutine will refresh next. A cyan background
					// marks the type whose object list is open.
					using (new SetColor(
						SetColor.Type.Content,
						Color.red,
						ti == sTypeInfo[refreshTypeIndex]))
					{
						using (new SetColor(
							SetColor.Type.Background,
							Color.cyan,
							ti == showDetailedTypeInfo))
						{
							if (GUI.Button(
								screenRect.Section(memoryRect),
								content,
								GUI.skin.textField.StyleWithFontSize(memoryLineHeight, memoryFontScale)))
							{
								// Clicking the open type closes its list; clicking any other type
								// switches the list to that type.
								showDetailedTypeInfo = showDetailedTypeInfo != ti
								                       	? ti
								                       	: null;
							}
						}
					}

					// advance percentage down for button height;
					memoryRect.y += memoryLineHeight;
				}
			}
		}

		// The object list stays drawn even after the type list is collapsed, because nothing here
		// clears showDetailedTypeInfo.
		if (showDetailedTypeInfo != null)
		{
			int count = showDetailedTypeInfo.DisplayCount;

			// The list is placed on whichever side of the memory block has more room. Example: a
			// block spanning 0.84 to 1.0 is on the right, so the list gets left 0.02 and width
			// 0.84 - 0.02 - 0.02 = 0.80.
			bool onRight = (memoryRect.xMin > 1 - memoryRect.xMax);
			float left = (onRight ? 0f : memoryRect.xMax) + ObjectsLftPadding;
			float width = (onRight ? memoryRect.xMin : 1f) - left - ObjectsRgtPadding;

			Rect listRect = new Rect(left, ObjectsTopPadding, width, 1f - ObjectsTopPadding - ObjectsBtmPadding);
			// The content height grows with the visible row count, so expanding nodes lengthens
			// the scroll range.
			Rect viewRect = new Rect(
				0,
				0,
				width - ObjectsScrollBarWidth - ScrollBarPadding,
				memoryLineHeight * count);

			occupiedRects.Add(screenRect.Section(listRect));

			// The scroll bar width is passed in pixels: Screen.width times the fraction. The using
			// block disposes the scroll bar after EndScrollView.
			using (VerticalScrollBar scrollSkin = new VerticalScrollBar(Screen.width * ObjectsScrollBarWidth))
			{
				// begin scroll view
				objectsScrollPos = GUI.BeginScrollView(
					screenRect.Section(listRect),
					objectsScrollPos,
					screenRect.Section(viewRect, HardCore.Unity.Math.Rect.OutOfBounds.Top | HardCore.Unity.Math.Rect.OutOfBounds.Bottom),
					GUI.skin.horizontalScrollbar,
					scrollSkin.Style);

				// calc button rect
				Rect buttonRect = new Rect(viewRect) {height = memoryLineHeight};

				// draw tree (headerless left justified list)
				foreach (ObjectData o in showDetailedTypeInfo)
				{
					using (new SetColor(SetColor.Type.Background, o.Color))
					{
						if (GUI.Button(
							screenRect.Section(
								buttonRect,
								HardCore.Unity.Math.Rect.OutOfBounds.Top | HardCore.Unity.Math.Rect.OutOfBounds.Bottom),
							o.Text,
							GUI.skin.textField.StyleWithFontSize(
								objectsLineHeight,
								objectsFontScale)))
						{
							// Only GameObjectData stores this flag; the base setter ignores it.
							// The row count changes on the next pass, when DisplayCount is read
							// again.
							o.IsExpanded = !o.IsExpanded;
						}
					}
					// Rows advance by memoryLineHeight, matching the height given to viewRect,
					// although each row's font is sized from objectsLineHeight.
					buttonRect.y += memoryLineHeight;
				}

				// end scroll view
				GUI.EndScrollView();
			}
		}
		// ReSharper restore ImplicitlyCapturedClosure
	}
	
	/// <summary>
	/// Refreshes the type at refreshTypeIndex, then moves forward to the next enabled type,
	/// wrapping around. If no other type is enabled, the search returns to the same index. Example:
	/// with only types 0 and 3 enabled, the refreshes alternate 0, 3, 0.
	/// </summary>
	IEnumerator RefreshTypeData()
	{
		while (true)
		{
			// refresh that type
			sTypeInfo[refreshTypeIndex].Refresh();
			int curIndex = refreshTypeIndex;
			
			// move to the next type to refresh
			// by starting with the next item, not the current
			do	{
				// Types.Count equals sTypeInfo.Count, so the wrapped index is always valid for
				// both lists.
				refreshTypeIndex = (refreshTypeIndex + 1) % Types.Count;
			}
			while (refreshTypeIndex != curIndex
			       && !this[sTypeInfo[refreshTypeIndex].Type]);

			yield return new WaitForSeconds(refreshDelay);
		}
// ReSharper disable FunctionNeverReturns
	}
// ReSharper restore FunctionNeverReturns
}
