/*
 * Declares the audio sub-item pick modes and the two sub-item kinds, clip and item.
 */
using UnityEngine;
using System;

public enum AudioPickSubItemMode
{
	Disabled,
	Random,
	RandomNotSameTwice, 
	Sequence,
	SequenceWithRandomStart,
	AllSimultaneously,
	TwoSimultaneously,
	StartLoopSequenceWithFirst,
    RandomNotSameTwiceOddsEvens,
}
public enum AudioSubItemType
{
	Clip,
	Item
}
