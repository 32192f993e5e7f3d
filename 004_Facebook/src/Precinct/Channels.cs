using System;
using HardCore;

namespace Precinct
{
	/// <summary>
	/// Bit-flag channels; each member is a distinct power of two, so members can be combined.
	/// </summary>
	[Flags]
	[HardCore.Channels]
	public enum Channels : int
	{
		Camera = 1 << 0,
        ChoosePolice = 1 << 1,
        FlowMan = 1 << 2,
	}
}
