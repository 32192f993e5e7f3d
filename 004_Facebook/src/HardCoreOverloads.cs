/*
 * Two plain option structs for a two-button dialog. Both carry a title, a description, and a label
 * and command string for each button; they differ only in holding one widget or a left and a right
 * object.
 */
using UnityEngine;
using HardCore.Blackboard;

public struct TwoButtonOneWidgetOptions
{
    public string title;
    public string description;
    public string leftButtonText;
    public string rightButtonText;
    
    public string leftCommand;
    public string rightCommand;

    public GameObject widget;
}

public struct TwoButtonTwoWidgetOptions
{
    public string title;
    public string description;
    public string leftButtonText;
    public string rightButtonText;

    public string leftCommand;
    public string rightCommand;

    public GameObject leftObject;
    public GameObject rightObject;
}
