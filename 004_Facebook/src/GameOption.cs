/*
 * Each option class turns a UI selection into a backslash-separated command string through
 * Command(target, param), and exposes two flags, ShowAsActive and CommandOnSelect, that are false
 * unless a subclass overrides them. MovementOption keeps a list of candidate moves, each a list of
 * rows whose first row's "name" identifies the destination. SetMove records which entry matches a
 * destination, and the escort branches of the player and support commands read that entry's row
 * count. So SetMove must have returned true before Command runs those branches, because moveIndex
 * starts at -1. The other options build their strings from target or param alone.
 */
using System.Collections.Generic;
using HardCore.Blackboard;

public abstract class GameOption
{
	/// <header>Public Properties</header>

	#region Public Properties

	public virtual bool ShowAsActive
	{
		// Only RequestAssistanceUnchooseOption overrides this to true.
		get
		{
			return false;
		}
	}

	public virtual bool CommandOnSelect
	{
		get
		{
			// RequestAssistanceChooseOption and RequestAssistanceUnchooseOption override this to
			// true.
			return false;
		}
	}

	#endregion

	/// <header>Public Methods</header>

	#region Public Methods

	public abstract string Command(string target, string param);

	#endregion
}

public abstract class MovementOption: GameOption
{
	/// <header>Protected Field</header>

	#region Protected Fields

	protected readonly List<List<Row>> moves;
	/// <summary>
	/// Command compares param with this street; a match takes precedence over the Escort flag.
	/// </summary>
	protected readonly string escortVanStreet;
	/// <summary>
	/// Stays -1 until SetMove finds a match, and a failed SetMove sets it back to -1.
	/// </summary>
	protected int moveIndex = -1;
	protected bool escort;

	#endregion

	/// <header>Constructors</header>

	#region Constructors

	public MovementOption(List<List<Row>> moves, string escortVanStreet)
	{
		this.moves = moves;
		this.escortVanStreet = escortVanStreet;
	}

	#endregion

	/// <header>Public Properties</header>

	#region Public Members

	public List<List<Row>> Moves
	{
		get
		{
			return this.moves;
		}
	}

	public bool Escort
	{
		get
		{
			return escort;
		}

		set
		{
			this.escort = value;
		}
	}

	public abstract bool AllowsEscort { get; }

	#endregion

	/// <header>Public Methods</header>

	#region Public Methods

	public bool SetMove(string dest)
	{
		// FindIndex returns the first move whose first row's "name" equals dest (compared as
		// Value), or -1, so every inner list must hold at least one row.
		moveIndex = this.moves.FindIndex((List<Row> m) => ((Value) m[0].Get<Text>("name")) == (Value) dest);

		return moveIndex >= 0;
	}

	#endregion
}

public class PlayerMovementOption: MovementOption
{
	/// <header>Constructors</header>
	
	#region Constructors

	public PlayerMovementOption(List<List<Row>> moves, string escortVanStreet) : 
		base(moves, escortVanStreet)
	{
	}

	#endregion

	/// <header>Public Properties</header>

	#region Public Properties

	public override bool AllowsEscort
	{
		get
		{
			return true;
		}
	}
	
	#endregion

	/// <header>Public Methods</header>
	
	#region Public Methods

	public override string Command(string target, string param)
	{
		if (param == escortVanStreet)
		{
			// If the selected move holds 3 rows and param is the escort street S, the result is
			// MOVE_TO_ESCORT\S\2.
			return string.Format("MOVE_TO_ESCORT\\{0}\\{1}", param, this.moves[this.moveIndex].Count - 1);
		}
		else if (escort)
		{
			// Reached only when param is not the escort street and Escort is set; the count suffix
			// works the same way as in the branch above.
			return string.Format("ESCORT_TO\\{0}\\{1}", param, this.moves[this.moveIndex].Count - 1);
		}
		else
		{
			// A plain move needs neither moveIndex nor the row count.
			return "MOVE\\" + param;
		}
	}

	#endregion
}

/// <summary>
/// Follows the same three-way branching as PlayerMovementOption, with SUPPORT_ prefixes on each
/// command.
/// </summary>
public class SupportMovementOption: MovementOption
{
	/// <header>Constructors</header>
	
	#region Constructors

	public SupportMovementOption(List<List<Row>> moves, string escortVanStreet) : 
		base(moves, escortVanStreet)
	{
	}

	#endregion
	
	/// <header>Public Properties</header>

	#region Public Properties

	public override bool AllowsEscort
	{
		get
		{
			return true;
		}
	}

	#endregion

	/// <header>Public Methods</header>
	
	#region Public Methods

	public override string Command(string target, string param)
	{
		if (param == escortVanStreet)
		{
			return string.Format("SUPPORT_MOVE_TO_ESCORT\\{0}\\{1}", param, moves[moveIndex].Count - 1);
		}
		else if (escort)
		{
			return string.Format("SUPPORT_ESCORT_TO\\{0}\\{1}", param, moves[moveIndex].Count - 1);
		}
		else
		{
			return "SUPPORT_MOVE\\" + param;
		}
	}

	#endregion
}

/// <summary>
/// Command never reads moveIndex, Escort or the escort street, so SetMove has no effect on its
/// output.
/// </summary>
public class CoordinateOption: MovementOption
{
	/// <header>Constructors</header>
	
	#region Constructors

	public CoordinateOption(List<List<Row>> moves) : 
		base(moves, string.Empty)
	{
		
	}

	#endregion

	/// <header>Public Properties</header>
	
	#region Public Properties

	public override bool AllowsEscort
	{
		get
		{
			return false;
		}
	}

	#endregion
	
	/// <header>Public Methods</header>
	
	#region Public Methods

	public override string Command(string target, string param)
	{
		// With target A and param B, the result is COORDINATE\A\B.
		return "COORDINATE\\" + target + "\\" + param;
	}

	#endregion
}

public class CityKnowledgeRerollOption: GameOption
{
	/// <header>Constructors</header>

	#region Constructors

	public CityKnowledgeRerollOption()
	{
	}

	#endregion

	/// <header>Public Methods</header>

	#region Public Methods

	public override string Command(string target, string param)
	{
		// Only param reaches the command; target is ignored.
		return string.Format("CHOICE_CITYKNOWLEDGE_REROLL\\{0}", param);
	}

	#endregion
}

public class RequestAssistanceChooseOption: GameOption
{
	/// <header>Constructors</header>

	#region Constructors
	
	public RequestAssistanceChooseOption()
	{
		
	}

	#endregion

	/// <header>Public Properties</header>
	
	#region Public Proprties
	
	public override bool CommandOnSelect
	{
		get
		{
			return true;
		}
	}
	
	#endregion

	/// <header>Public Methds</header>
	
	#region Public Methods
	
	public override string Command(string target, string param)
	{
		// Uses target and ignores param; because CommandOnSelect is true, selecting this option
		// issues the command.
		return string.Format("CHOOSE_REQUEST_ASSISTANCE_PLAYER\\{0}", target);
	}

	#endregion
}

public class RequestAssistanceUnchooseOption: GameOption
{
	/// <header>Constructors</header>

	#region Constructors

	public RequestAssistanceUnchooseOption()
	{
		
	}

	#endregion

	/// <header>Public Properties</header>
	
	#region Public Properties
	
	public override bool ShowAsActive
	{
		get
		{
			return true;
		}
	}
	
	public override bool CommandOnSelect
	{
		get
		{
			return true;
		}
	}

	#endregion

	/// <header>Public Methods</header>
	
	#region Public Methods
	
	public override string Command(string target, string param)
	{
		// Mirrors the choose option, and ShowAsActive is also true here.
		return string.Format("UNCHOOSE_REQUEST_ASSISTANCE_PLAYER\\{0}", target);
	}

	#endregion
}
