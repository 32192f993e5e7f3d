/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

public class TwoButtonOneWidgetDialog : MonoBehaviour
{
}
