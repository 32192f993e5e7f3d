/*
 * Shows the average frame rate, in a rectangle given as a fraction of the screen. Update keeps the
 * most recent per-frame rates, up to Frames of them, and OnGUI averages and draws them.
 */
using System.Collections.Generic;
using UnityEngine;

using HardCore.Unity.MathExtensions;
using HardCore.Unity.GUI;

[AddComponentMenu("HardCore/Debug/Frame Rate Display")]
public class HardCoreFrameRateDisplay : MonoBehaviour
{
  public const float FontScaleMin = 0.1f;
  public const float FontScaleMax = 1f;
  public const float FontScaleDefault = 0.8f;

  [HideInInspector, SerializeField]
  Rect display = new Rect(0, 0, 0.12f, 0.035f);
  public Rect Display
  {
    get { return display; }
    // The rectangle is stored in normalized screen fractions, which OnGUI maps to pixels.
    set { display = value.ClampToNormalized(); }
  }

  [HideInInspector, SerializeField]
  float fontScale = FontScaleDefault;

  public float FontScale
  {
    get { return fontScale; }
    set { fontScale = Mathf.Clamp(value, FontScaleMin, FontScaleMax); }
  }

  public const int FramesMin = 1;
  public const int FramesMax = 120;

  [HideInInspector, SerializeField]
  int frames = FramesMin;

  public int Frames
  {
    get { return frames; }
    set
    {
      value = Mathf.Clamp(value, FramesMin, FramesMax);
      if (value != Frames)
      {
        frames = value;
      }
    }
  }

  List<float> frameTimes = new List<float>();

  void Update()
  {
    int frameIndex = frames - 1;
    // Trims the window to Frames - 1 entries before adding the new one. For example, with Frames =
    // 4 and four stored rates, one is removed and the window holds four again.
    int diff = Mathf.Max(frameTimes.Count - frameIndex, 0);
    if (diff > 0)
    {
      frameTimes.RemoveRange(0, diff);
    }

    float frameRate = 1f / Time.unscaledDeltaTime;
    frameTimes.Add(frameRate);
  }

  void OnGUI()
  {
    float frameRate = 0;
    frameTimes.ForEach((float ft) => frameRate += ft);
    // The sum is divided by Frames, the configured window size.
    frameRate /= frames;

    var screenBuf = new Rect(0, 0, Screen.width, Screen.height);
    var pos = screenBuf.Section(display);

    GUI.Label(pos, string.Format("{0:0.00} FPS", frameRate), GUI.skin.textField.StyleWithFontSize(display.height,
        fontScale));
  }
}
