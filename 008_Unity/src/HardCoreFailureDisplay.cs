/*
 * Shows recent warnings, errors and exceptions as a list of clickable lines at the bottom of the
 * screen. Warnings and errors come from the HardCore Debug streams, and exceptions come from
 * Unity's log callback. Each one is stored as a Failure that ages each frame and is dropped once
 * it has been shown longer than DisplayTime. Clicking a line highlights it. While a line is
 * highlighted, aging stops, and the line's full message and stack frames are drawn from the top of
 * the screen.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Debug = HardCore.Debug;
using HardCore.Unity.GUI;

[AddComponentMenu("HardCore/Debug/Failure Display")]
public class HardCoreFailureDisplay : MonoBehaviour
{
  public const float DisplayTimeDefault = 5;

  [Range(0, 60)]
  public float DisplayTime = DisplayTimeDefault;

  [Range(0, 1)]
  public float DisplayLineHeight = 0.05f;

  [Range(0, 1)]
  public float DisplayFooterSpacing = 0.035f;

  [Range(0, 1)]
  public float DisplayHighlightMargin = 0.025f;

  /// <summary>
  /// Kept in arrival order, so the oldest entry is at index 0.
  /// </summary>
  readonly List<Failure> failures = new List<Failure>();
  Texture2D white;
  Failure highlight;

  void Awake()
  {
    // Process earlier messages
    Debug.AddWarningStream(WarningHandler);
    // These handlers only receive messages sent through HardCore Debug. Unity's own log is watched
    // separately below for exceptions.
    Debug.AddErrorStream(ErrorHandler);

    // Process later messages
    Application.logMessageReceived += LogCallback;
  }

  /// <summary>
  /// Unsubscribes from the same three sources, so a destroyed component is no longer called.
  /// </summary>
  void OnDestroy()
  {
    Debug.RemoveWarningStream(WarningHandler);
    Debug.RemoveErrorStream(ErrorHandler);
    Application.logMessageReceived -= LogCallback;
  }

  void Start()
  {
    white = new Texture2D(1, 1);
    white.SetPixel(0, 0, Color.white);
    white.Apply();
  }

  void Update()
  {
    // While a failure is highlighted, no entry ages, so nothing expires while it is being read.
    if (highlight == null)
    {
      failures.ForEach((f) => f.Update(Time.deltaTime));
    }

    // Every entry ages by the same amount, so the front entry is always the oldest. Removing from
    // the front until one is not complete clears every expired entry.
    while (failures.Count > 0 && failures[0].IsComplete(DisplayTime))
    {
      failures.RemoveAt(0);
    }

    // Clears the highlight if its failure was removed, which lets aging resume.
    if (highlight != null && !failures.Contains(highlight)) { highlight = null; }
  }

  void OnGUI()
  {
    // Uses the size of the rendering camera when there is one, and otherwise the screen size.
    var screenBuf = new Rect(0, 0, Camera.current != null ? Camera.current.pixelWidth : Screen.width,
        Camera.current != null ? Camera.current.pixelHeight : Screen.height);
    float lineHeight = screenBuf.height * DisplayLineHeight;

    var buttonStyle = new GUIStyle(GUI.skin.textField);
    buttonStyle.fontSize = (int) (lineHeight * 0.7f);
    buttonStyle.alignment = TextAnchor.MiddleCenter;

    var highlightStyle = new GUIStyle(buttonStyle);
    highlightStyle.normal.background = white;

    var labelStyle = new GUIStyle(GUI.skin.label);

    // Stacks the list upward from the footer. For example, with a height of 1000 and three
    // failures, the line height is 50, and the first row starts at 965 - 150 = 815.
    float y = screenBuf.height * (1f - DisplayFooterSpacing) - lineHeight * failures.Count;

    foreach (var failure in failures)
    {
      var rect = new Rect(0, y, screenBuf.width, lineHeight);

      if (failure == highlight)
      {
        // Draws the white background under a dark red tint for this row only.
        using (new SetColor(SetColor.Type.All, new Color(0.5f, 0f, 0f)))
        {
          GUI.Label(rect, string.Empty, highlightStyle);
        }
      }

      GUI.Label(rect, failure.ToString(), buttonStyle);
      // An invisible button over the same rectangle makes the whole row clickable. A second click
      // on the highlighted row clears the highlight.
      if (GUI.Button(
            new Rect(0, y, screenBuf.width, lineHeight),
            string.Empty, labelStyle))
      {
        highlight = highlight == failure ? null : failure;
      }

      y += lineHeight;
    }

    if (highlight != null)
    {
      y = 0;

      Rect messageRect = new Rect(0, y, Screen.width, lineHeight);
      var lines = FormatDisplayText(messageRect, buttonStyle, highlight.Message).
          ToArray();
      messageRect.height *= lines.Length;
      if (lines.Length > 0)
      {       
        // Left alignment is used only for the wrapped message. It is set back to centered
        // afterward, because the same style also draws the frames.
        buttonStyle.alignment = TextAnchor.MiddleLeft;
      }
      GUI.Label(messageRect, string.Join("\n", lines), buttonStyle);
      buttonStyle.alignment = TextAnchor.MiddleCenter;

      y += messageRect.height;

      // Frames are drawn in a column inset by DisplayHighlightMargin on each side.
      foreach (string frame in highlight.Frames)
      {
        var rect = new Rect(screenBuf.width * DisplayHighlightMargin, y, screenBuf.width * (1 - 2 * DisplayHighlightMargin), lineHeight);
        GUI.Label(rect, frame, buttonStyle);
        y += lineHeight;
      }
    }
  }

  /// <summary>
  /// Breaks text into lines that fit the rectangle's width. It first guesses a split in proportion
  /// to the overflow, then shortens the split until it fits, then recurses on the rest. For
  /// example, 100 characters measuring 800 wide in a 400-wide rectangle give a first guess of 50
  /// characters.
  /// </summary>
  IEnumerable<string> FormatDisplayText(Rect rect, GUIStyle style, string text)
  {
    float textWidth;
    if (!Fits(rect, style, text, out textWidth))
    {
      var lines = new List<string>();
      int lineLength = Mathf.CeilToInt(text.Length * (rect.width / textWidth));
      while (!Fits(rect, style, text.Substring(0, lineLength)))
      {
        lineLength--;
      }
      lines.Add(text.Substring(0, lineLength));
      lines.AddRange(FormatDisplayText(rect, style, text.Substring(lineLength)));
      return lines;
    }
    else
      return new string[] { text };
  }

  bool Fits(Rect rect, GUIStyle style, string text)
  {
    float dummy;
    return Fits(rect, style, text, out dummy);
  }

  bool Fits(Rect rect, GUIStyle style, string text, out float textWidth)
  {
    GUIContent gc = new GUIContent(text);
    Vector2 size = style.CalcSize(gc);
    textWidth = size.x;
    // The comparison is strict, so text exactly as wide as the rectangle counts as not fitting.
    return textWidth < rect.width;
  }

  void WarningHandler(string str)
  {
    var st = new StackTrace();
    var sfs = st.GetFrames();
    // Drops the leading frames whose text contains "Debug", so the trace starts past the logging
    // calls.
    string[] stackTrace = sfs.Select((sf) => sf.ToString()).SkipWhile((sf) => sf.Contains("Debug")).
        ToArray();
    failures.Add(new Failure(LogType.Warning, str, stackTrace));
  }

  void ErrorHandler(string str)
  {
    var st = new StackTrace();
    var sfs = st.GetFrames();
    string[] stackTrace = sfs.Select((sf) => sf.ToString()).SkipWhile((sf) => sf.Contains("Debug")).
        ToArray();
    failures.Add(new Failure(LogType.Error, str, stackTrace));
  }

  void LogCallback(string condition, string stackTrace, LogType type)
  {
    if (type == LogType.Exception)
    {
      // A message is taken only for exceptions. It is the first line left after skipping the
      // "Debug" lines, or the whole trace if nothing is left.
      string[] st = stackTrace.Split('\n').SkipWhile((sf) => sf.Contains("Debug")).ToArray();
      failures.Add(new Failure(type, st.Length > 0 ? st[0]
          : stackTrace, st));
    }
  }

  class Failure
  {
    public Failure(LogType type, string message, string[] frames)
    {
      this.type = type;
      this.message = message;
      this.frames = frames;
      time = 0;
    }

    readonly LogType type;
    public LogType Type { get { return type; } }
    readonly string message;
    public string Message { get { return message; } }
    readonly string[] frames;
    public string[] Frames { get { return frames; } }


    /// <summary>
    /// Seconds this entry has aged. It grows only through Update.
    /// </summary>
    float time;

    public void Update(float deltaTime)
    {
      time += deltaTime;
    }

    public bool IsComplete(float displayTime)
    {
      // The check is strict, so an entry expires only after its age exceeds displayTime.
      return time > displayTime;
    }

    public override string ToString()
    {
      return string.Format("{0}: {1}", type, message);
    }
  }
}
