/*
 * Client renderer that passes the rules engine's ClientRender callbacks on to the Unity scene and
 * to an on-screen debug panel. Most callbacks are forwarded to a Debug_UnityRenderer and, when one
 * exists in the scene, to UnityGameState. Commands are taken from the debug panel first and from
 * the scene otherwise. Init has to run before OnGUI or any callback that uses debugRender. A
 * freshly loaded state is held until YourTeamIs arrives and is only then built in the scene.
 */
using UnityEngine;
using Precinct;
using GaldaTec.RulesEngine;

public class Precinct_UnityRender : MonoBehaviour, ClientRender {

    /// <summary>
    /// When true and the build info reports a release build, the debug buttons are drawn as inert
    /// boxes instead of clickable buttons.
    /// </summary>
    public bool DisableButtonsInRelease = false;

    UnityGameState unityState = null;
    /// <summary>
    /// Finds the scene's UnityGameState lazily; Unity's null check repeats the search on later
    /// reads while none exists or after it is destroyed.
    /// </summary>
    public UnityGameState UnityState {
        get {
            if (!unityState) {
                unityState = GameObject.FindObjectOfType<UnityGameState>();
            }
            return unityState;
        }
    }

    FlowMan flowMan = null;
    /// <summary>
    /// Same lazy caching for the FlowMan read from UI.Instance.
    /// </summary>
    FlowMan FlowMan {
        get {
            if (!flowMan) {
                flowMan = UI.Instance.FlowMan;
            }
            return flowMan;
        }
    }

    private Debug_UnityRenderer debugRender = null;
    private Vector2 logScroll = Vector2.zero;
    private Vector2 buttonsScroll = Vector2.zero;
    private Vector2 eventsScroll = Vector2.zero;

    private Precinct_MayI mayI = null;
    public Precinct_MayI MayI {
        get {
            return mayI;
        }
    }

    public void Init () {
        mayI = new Precinct_MayI();
        debugRender = new Debug_UnityRenderer (mayI);
    }

    /// <summary>
    /// Stays false unless Start reads a true Release flag, so the buttons remain clickable by
    /// default.
    /// </summary>
    bool release = false;

    /// <summary>
    /// Missing build info, or a NullReferenceException while reading it, leaves release false.
    /// </summary>
    void Start(){
        var hardCoreBuildInfo = HelperExtensions.FindFirstSceneObject<HardCoreBuildInfo>();
        if (hardCoreBuildInfo != null) {
            try {
                release = hardCoreBuildInfo.Get<bool>("JenkinsInfo", "Release");
            } catch (System.NullReferenceException) {
                //built in Unity, give access but no fields
            }
        }
    }

    void OnGUI(){

        // Layout: the column at x = 50 holds the event list on top and the buttons below, and the
        // log sits at x = EventsWidth. On a 1280x720 screen, Width = 540, EventsWidth = 690,
        // HalfHeight = 320, and ButtonsY = 20 + 320 + 20 = 360.
        int Width = Screen.width/2 - 100;
        int ButtonsHeight = Screen.height/2-40;
        int DebugWidth = 50;
        int EventsWidth = Screen.width - Width - 50;
        int Height = 20;
        int EventsHeight = Screen.height-40;
        int HalfHeight = Screen.height/2 - 40;
        int RowHeight = 40;

        int ButtonsY = Height+HalfHeight+20;

        // The log's scrollable area is fixed at 1000 pixels high regardless of how long the buffer
        // is.
        logScroll = GUI.BeginScrollView (new Rect( EventsWidth , Height , Width+20 , EventsHeight ) , logScroll , new Rect (0 , 0 , Width-100 , 1000));
        GUI.Box (new Rect ( 0 , 0 , Width , 1000 ), string.Empty);
        GUI.Label (new Rect ( 0 , 0 , Width , 1000 ), debugRender.GetRenderBuffer ());
        GUI.EndScrollView ();

        var style = new GUIStyle ("Box") {
            alignment = TextAnchor.MiddleCenter
        };


        var buttons = debugRender.GetButtons ();
        // Content height grows by 40 pixels per button, so 12 buttons give a 480-pixel scroll
        // area.
        buttonsScroll = GUI.BeginScrollView (new Rect( DebugWidth , ButtonsY , Width+20 , ButtonsHeight ) , buttonsScroll , new Rect (0 , 0 , Width , buttons.Count * RowHeight));
        for (int i = 0; i < buttons.Count; i++) {
            Rect rect = new Rect (0 , i * RowHeight , Width , RowHeight);
            if (DisableButtonsInRelease && release) {
                GUI.Box (rect, buttons[i], style);
            } else if (GUI.Button (rect, buttons[i])) {
                // A button is identified by its position in the list; the debug renderer receives
                // the index, not the label.
                debugRender.ButtonPressed (i);
            }
        }
        GUI.EndScrollView ();

        var events = debugRender.GetEventQueue ();
        // Events are listed in 20-pixel rows, each prefixed with its position, such as "0)".
        eventsScroll = GUI.BeginScrollView (new Rect( DebugWidth , Height , Width+20 , HalfHeight ) , eventsScroll , new Rect (0 , 0 , Width , events.Count * Height));
        for (int i = 0; i < events.Count; i++) {
            GUI.Box (new Rect (0 , i*Height , Width , Height), string.Empty + i +")"+ events[i]);
        }
        GUI.EndScrollView ();
    }

    /// <summary>
    /// Rebuilds the debug view and, if a UnityGameState exists, the scene from the given state.
    /// </summary>
    public void CompletelyNewState (GameState state) {
        Debug.Log ("CompletelyNewState");        
        debugRender.CompletelyNewState (state);
        if (UnityState != null) {
            UnityState.Create (state);
        }
    }

    /// <summary>
    /// Holds a loaded state until YourTeamIs builds the scene from it once and clears it.
    /// </summary>
    GameState storedInitialState;
    public void RenderFreshlyLoadedState (GameState state) {
        Debug.Log ("Setting current to loaded");
        storedInitialState = state;
    }

    public void GameOn () {
        FlowMan.GameReadyToRender ();
        Debug.Log ("GameOn");
        debugRender.GameOn ();
    }

    /// <summary>
    /// Commands from the debug panel take priority; the scene is asked only when the panel returns
    /// null.
    /// </summary>
    public string GetCommand () {
        string com = debugRender.GetCommand ();
        if (com == null && UnityState != null) {
            com = UnityState.GetCommand ();
        }
        return com;
    }

    public void KeyboardInput (char input) {
        Debug.Log ("KeyboardInput:"+input);
    }

    public void ShowEvent (string ev, GameState ultimateState) {
        Debug.Log ("ShowEvent:"+ev);        
        FlowMan.GameReadyToRender ();
        debugRender.ShowEvent (ev, ultimateState);
        if (UnityState != null) {
            UnityState.ProcessEvent (ev, ultimateState);
        }
        // Sets the events scroll far past the end of the list so the next OnGUI shows the newest
        // entries.
        eventsScroll.y = 100000;
    }

    /// <summary>
    /// The team is passed to the scene before any stored loaded state is created there; the stored
    /// state is cleared even when no UnityGameState exists.
    /// </summary>
    public void YourTeamIs (string team) {
        Debug.Log ("YourTeamIs:"+team);        
        if (UnityState != null) {
            UnityState.YourTeamIs (team);
        }
        debugRender.YourTeamIs (team);
        if (storedInitialState != null) {
            if (UnityState != null) {
                UnityState.Create (storedInitialState);
            }
            storedInitialState = null;
        }
    }
}
