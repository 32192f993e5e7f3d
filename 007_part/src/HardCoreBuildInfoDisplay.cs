using HardCore;
using UnityEngine;

/// <summary>
/// Displays build information on screen.
/// </summary>
[AddComponentMenu("HardCore/Debug/Build Info Display")]
public class HardCoreBuildInfoDisplay : MonoBehaviour
{
    public bool ShowBuildInfo = true;

    // Area in normalized coordinates on the screen for the build info, in the form X, Y, Width, Height
    public Rect BuildInfoArea = new Rect(0.0f, 0.965f, 0.12f, 0.035f);

    private HardCoreBuildInfo buildInfo;
    
    private void Awake()
    {
        buildInfo = FindObjectOfType<HardCoreBuildInfo>();
    }

    private void OnGUI()
    {
        if (ShowBuildInfo)
        {
            var buildId = "Unknown";
            try
            {
                // Prefers the build number, falls back to the changelist, and shows "Unknown" when
                // neither is available or buildInfo is missing.
                buildId = string.Format("Build {0}", buildInfo.Get<int>("JenkinsInfo", "BuildNum"));
            }
            catch
            {
                try
                {
                    buildId = string.Format("CL {0}", buildInfo.Get<int>("PerforceInfo", "Changelist"));
                }
                catch
                {
                }
            }

            // Handle the cases where there is no current camera by falling back to the screen size.
            var w = Camera.current != null ? Camera.current.pixelWidth : Screen.width;
            var h = Camera.current != null ? Camera.current.pixelHeight : Screen.height;
            // Scales the normalized area to pixels; with the default area on a 1920x1080 screen
            // this is about 230x38 pixels at the bottom-left.
            var buildInfoAreaRect = Rect.MinMaxRect(BuildInfoArea.xMin * w, BuildInfoArea.yMin * h, BuildInfoArea.xMax * w, BuildInfoArea.yMax * h);
            GUI.Label(buildInfoAreaRect, buildId, LabelStyle(buildInfoAreaRect));
        }
    }

    // Cached label style, rebuilt whenever the label size changes.
    private static GUIStyle sLabelStyle;
    private static float sLabelWidth;
    private static float sLabelHeight;
    private static GUIStyle LabelStyle(Rect rect)
    {
        return LabelStyle(rect.width, rect.height);
    }

    private static GUIStyle LabelStyle(float width, float height)
    {
        // OnGUI runs several times per frame, so the style is rebuilt only when the label size
        // changes.
        if (sLabelStyle == null || sLabelWidth != width || sLabelHeight != height)
        {
            sLabelStyle = new GUIStyle(GUI.skin.textField);
            // Padding is 3% of width and 5% of height, rounded up; a 38-pixel-high label gets 2
            // pixels top and bottom and a 29-point font.
            var paddingWidth = Mathf.CeilToInt(width*0.03f);
            var paddingHeight = Mathf.CeilToInt(height*0.05f);
            sLabelStyle.padding = new RectOffset(paddingWidth, paddingWidth, paddingHeight, paddingHeight);
            sLabelStyle.fontSize = Mathf.CeilToInt(height * 0.75f);
            sLabelWidth = width;
            sLabelHeight = height;
        }
        
        return sLabelStyle;
    }
}
