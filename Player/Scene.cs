// The first scene as the Unity player loads it: scenes are not written here, so Build makes its root objects
// with the references their serialized fields hold, and Do runs one console line on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngineHost;
using Object = UnityEngine.Object;

namespace PrecinctPlayer
{
    public static class Scene
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The difficulty toggles in the order CreateGameValues reads them (SetDifficulty).</summary>
        static readonly string[] difficulties = { "rookie", "patrol_officer", "sergeant", "lieutenant", "captain", "chief", "custom" };

        /// <summary>Prefabs are assets, not scene objects: they sit under this root, which never wakes.</summary>
        static GameObject prefabs;

        /// <summary>
        /// Builds the first scene and wakes it. Every object is made asleep, given the references the scene file
        /// holds, then the roots wake in order, as a loaded scene's objects do. Screens and popups are blank
        /// placeholders under UI; the scripts that live on a screen (CreateGameValues, the saved-games list, the
        /// debug board) are children of theirs, so they show and hide with it.
        /// </summary>
        public static UI Build()
        {
            prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var roots = new List<GameObject>();
            Root<HardCoreDebugController>(roots);
            var ui = Root<UI>(roots);
            var screenMan = Root<FEScreenMan>(roots);
            var popupMan = Root<FEPopupMan>(roots);
            // Named as in the scene file, where AutoReconnector finds it.
            var flowMan = Root<FlowMan>(roots);
            flowMan.name = "FrontendScreenMan";
            var offline = Root<Offline_Precinct>(roots);
            var online = Root<Online_Precinct>(roots);
            var parse = Root<ParseInterface>(roots);
            var versionChecker = Root<HardCoreVersionChecker>(roots);
            var buildInfo = Root<HardCoreBuildInfo>(roots);
            // What the editor seeds when the component is added (JenkinsInfo, PerforceInfo).
            typeof(HardCoreBuildInfo).GetMethod("Reset", Fields).Invoke(buildInfo, null);

            foreach (var go in Blank(screenMan, ui.gameObject, "StartScreen").Concat(Blank(popupMan, ui.gameObject)))
                go.SetActive(false);
            screenMan.StartScreen = screenMan.Screen_MainMenu;

            var values = Child<CreateGameValues>(screenMan.Screen_CreateGame);
            Blank(values, values.gameObject);
            Toggles(values);
            var fileList = Child<InitOfflineFileList>(screenMan.Screen_ChoosePNPGame);
            var entry = Child<OfflineGameButton>(prefabs);
            Blank(entry, entry.gameObject);
            fileList.ButtonPrefab = entry.gameObject;
            fileList.FlowMan = flowMan;
            Blank(fileList, fileList.gameObject);
            var render = Child<Precinct_UnityRender>(screenMan.Screen_Gameplay);
            var inviteCode = Child<InviteCodeDisplay>(screenMan.Screen_Gameplay);
            Blank(inviteCode, inviteCode.gameObject, "displayText");
            inviteCode.displayText = Child<Text>(inviteCode.displayObject, "displayText");
            var account = Child<AccountDetails>(popupMan.Popup_CreateAccountDetails);
            Blank(account, account.gameObject);
            account.createButton.onClick.AddListener(flowMan.Button_CreateNewAccountDetailsAreConfirmed);
            var signIn = Child<SignInValues>(screenMan.Screen_SignIn);
            // The display name the new account gets is the one the account details popup asks for.
            signIn.displayName = account.userNameField;
            Blank(signIn, signIn.gameObject);
            var invite = Child<InviteValues>(screenMan.Screen_Invitation);
            Blank(invite, invite.gameObject);
            var myGames = Child<MyGamesList>(screenMan.Screen_ChooseOnlineGame);
            var onlineEntry = Child<OnlineGameButton>(prefabs);
            Blank(onlineEntry, onlineEntry.gameObject);
            myGames.GamePrefab = onlineEntry.gameObject;
            myGames.ParseInterface = parse;
            myGames.FlowMan = flowMan;
            Blank(myGames, myGames.gameObject);
            // The disconnected popup retries every few seconds until the game is back.
            popupMan.Popup_Disconnected.AddComponent<AutoReconnector>().PERIOD = 5;

            Set(ui, "flowMan", flowMan);
            Set(ui, "screenMan", screenMan);
            Set(ui, "popupMan", popupMan);
            flowMan.ScreenMan = screenMan;
            flowMan.PopupMan = popupMan;
            flowMan.VersionChecker = versionChecker;
            flowMan.KeepMeSignedInToggle = Child<Toggle>(screenMan.Screen_SignIn, "KeepMeSignedInToggle");
            flowMan.KeepMeSignedInToggle.onValueChanged.AddListener(on => flowMan.ToggleKeepMeSignedIn());
            flowMan.offlineGame = offline;
            flowMan.onlineGame = online;
            flowMan.render = render;
            flowMan.CreateGameValues = values;
            flowMan.InviteValues = invite;
            flowMan.AccountDetails = account;
            flowMan.SignInValues = signIn;
            flowMan.ParseInterface = parse;
            flowMan.gameObject.AddComponent<FacebookBehaviour>(); // FlowMan's GetComponent finds it
            offline.render = render;
            offline.initOfflineFileList = fileList;
            online.render = render;
            online.FlowMan = flowMan;
            online.PhotonServer = Child<PhotonServerAddress>(online.gameObject); // Cloud: the PHOTON_SERVER setting
            // Last, so that its buttons are numbered after the debug board's.
            Root<HardCoreFailureDisplay>(roots);

            foreach (var go in roots)
                go.SetActive(true);
            return ui;
        }

        /// <summary>A root object holding T, named as T, asleep until Build wakes the scene.</summary>
        static T Root<T>(List<GameObject> roots) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            roots.Add(go);
            return go.AddComponent<T>();
        }

        /// <summary>A child of parent holding T, named as T unless named.</summary>
        public static T Child<T>(GameObject parent, string name = null) where T : Component
        {
            var go = new GameObject(name ?? typeof(T).Name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Gives each unset public reference of target, but those named in except, a blank placeholder under
        /// parent named as the field: a bare GameObject, or one holding the component the field wants.
        /// </summary>
        public static List<GameObject> Blank(Component target, GameObject parent, params string[] except)
        {
            var made = new List<GameObject>();
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(target) || except.Contains(f.Name))
                    continue;
                var go = f.FieldType == typeof(GameObject) ? new GameObject(f.Name) : new GameObject(f.Name, f.FieldType);
                go.transform.SetParent(parent.transform, false);
                f.SetValue(target, f.FieldType == typeof(GameObject) ? go : (object)go.transform.GetComponents<Component>().First(f.FieldType.IsInstanceOfType));
                made.Add(go);
            }
            return made;
        }

        /// <summary>Sets a private [SerializeField] field, as the scene file does.</summary>
        public static void Set(object target, string field, object value) { target.GetType().GetField(field, Fields).SetValue(target, value); }

        /// <summary>
        /// One toggle per entry of the values_ array of each toggle group (the difficulty group: one per
        /// difficulty), named group_value, e.g. players_2 or difficulty_sergeant. Their value-changed calls are
        /// the scene's: a difficulty toggle names its difficulty, any other one makes the screen read them all.
        /// </summary>
        static void Toggles(CreateGameValues values)
        {
            foreach (var f in typeof(CreateGameValues).GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(ToggleGroup)))
            {
                var group = (ToggleGroup)f.GetValue(values);
                string name = f.Name.Replace("Buttons", "");
                var array = (Array)typeof(CreateGameValues).GetField("values_" + name, Fields)?.GetValue(values);
                foreach (string value in array != null ? array.Cast<object>().Select(v => v.ToString()) : difficulties)
                {
                    var toggle = Child<Toggle>(group.gameObject, name + "_" + value);
                    toggle.group = group;
                    if (array == null)
                        toggle.onValueChanged.AddListener(on => values.SetDifficulty(value));
                    else
                        toggle.onValueChanged.AddListener(on => values.RadioButtonsUpdated());
                }
            }
        }

        // ---- the console ----

        static readonly Regex call = new Regex(@"^(?<object>[^\s.\[]+)(\[(?<index>\d+)\])?\.(?<method>\w+)(\s+(?<args>.*))?$");

        /// <summary>
        /// Runs one console line and answers null, or why nothing was done. A number clicks that IMGUI button;
        /// "click Name" clicks a uGUI control (a toggle); "type Field text" types text into an input field
        /// as the player would, ending the edit; "Object.Method args" calls the public method the
        /// scene's UI would call on Object (a GameObject name or component type name, Object[i] for the i-th
        /// of several); "quit" quits as Application.Quit does. An empty line only lets frames run.
        /// </summary>
        public static string Do(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
                return null;
            if (line == "quit")
            {
                Application.Quit();
                return null;
            }
            if (int.TryParse(line, out int number))
            {
                if (!Engine.Drawn.Any(d => d.Number == number))
                    return "no button " + number;
                Engine.Click(number);
                return null;
            }
            if (line.StartsWith("click "))
            {
                var go = Named(line.Substring(6).Trim()).FirstOrDefault();
                var handlers = go ? go.transform.GetComponents<IPointerClickHandler>() : new IPointerClickHandler[0];
                foreach (var h in handlers)
                    h.OnPointerClick(new PointerEventData(null));
                return handlers.Length > 0 ? null : "nothing to click called " + line.Substring(6).Trim();
            }
            if (line.StartsWith("type "))
            {
                string[] parts = line.Substring(5).Trim().Split(new[] { ' ' }, 2);
                var field = Named(parts[0]).Select(g => g.GetComponent<InputField>()).FirstOrDefault(f => f);
                if (!field)
                    return "no input field called " + parts[0];
                field.text = parts.Length > 1 ? parts[1] : "";
                field.onEndEdit.Invoke(field.text);
                return null;
            }
            var m = call.Match(line);
            if (!m.Success)
                return "not understood: type a button number, Object.Method args, click Name, type Field text or quit";
            string name = m.Groups["object"].Value;
            var found = Named(name);
            int index = m.Groups["index"].Success ? int.Parse(m.Groups["index"].Value) : 0;
            if (index >= found.Count)
                return "no scene object " + name + (m.Groups["index"].Success ? "[" + index + "]" : "");
            return Call(found[index], name, m.Groups["method"].Value, m.Groups["args"].Value);
        }

        /// <summary>
        /// The scene objects a console name means: GameObjects of that name or holding a component of that type,
        /// those in the live scene first, then hidden ones (screens not shown).
        /// </summary>
        public static List<GameObject> Named(string name)
        {
            return Resources.FindObjectsOfTypeAll<GameObject>()
                .Where(g => !Under(g, prefabs) && (g.name == name || g.transform.GetComponents<Component>().Any(c => c.GetType().Name == name)))
                .OrderBy(g => !g.activeInHierarchy).ToList();
        }

        static bool Under(GameObject go, GameObject root)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.gameObject == root)
                    return true;
            return false;
        }

        static string Call(GameObject go, string name, string method, string args)
        {
            var words = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var c in go.transform.GetComponents<MonoBehaviour>().OrderBy(c => c.GetType().Name != name))
                foreach (var mi in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(mi => mi.Name == method))
                {
                    var ps = mi.GetParameters();
                    if (words.Length < ps.Length || words.Length > ps.Length && ps.Length == 0)
                        continue;
                    object[] values;
                    try
                    {
                        // The last parameter takes the rest of the line.
                        values = ps.Select((p, i) => Convert(i == ps.Length - 1 ? string.Join(" ", words.Skip(i)) : words[i], p.ParameterType)).ToArray();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    try
                    {
                        object result = mi.Invoke(c, values);
                        return mi.ReturnType == typeof(void) ? null : "= " + result;
                    }
                    catch (TargetInvocationException e)
                    {
                        // As a UI event's call in Unity: logged, and the player goes on.
                        Debug.LogError(e.InnerException.ToString());
                        return name + "." + method + " failed: " + e.InnerException.Message;
                    }
                }
            return name + " has no public method " + method + " taking " + words.Length + " argument(s)";
        }

        static object Convert(string word, Type type)
        {
            if (type == typeof(GameObject))
                return Named(word).First(); // a scene object the UI event names, e.g. FEScreenMan.SetScreen Screen_Invitation
            return type.IsEnum ? Enum.Parse(type, word, true) : System.Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
        }

        /// <summary>What the game shows while it waits for a server.</summary>
        static readonly string[] waiting = { "Popup_OnlineVersionVerification", "Popup_SigningIn", "Popup_CreatingGame", "Popup_AcceptingInvite", "Popup_Connecting", "Popup_Loading", "RefreshingObject" };

        /// <summary>
        /// Runs frames until what the player sees has stayed the same for a few frames, or the player quit. While the
        /// game shows that it waits for a server, frames pass in real time (30 a second) until that goes.
        /// </summary>
        public static void Settle(int quietFrames = 5, int mostFrames = 1000)
        {
            string last = string.Join("\n", View().Select(p => p.Value));
            for (int i = 0, quiet = 0; i < mostFrames && (quiet < quietFrames || Waiting()) && !Engine.HasQuit; i++)
            {
                if (Waiting())
                    System.Threading.Thread.Sleep(33);
                Engine.Frame();
                string now = Engine.HasQuit ? last : string.Join("\n", View().Select(p => p.Value));
                quiet = now == last ? quiet + 1 : 0;
                last = now;
            }
        }

        static bool Waiting() { return waiting.Any(name => Named(name).Any(g => g.activeInHierarchy)); }

        /// <summary>
        /// What the player sees, by part: "screen" and "popup" (the ones shown), each script on them that shows
        /// texts, inputs or toggles (as Type, or Type[i] when there are several), then what the IMGUI code drew:
        /// "board" (labels), "events" (boxes) and "buttons" (numbered). Parts that show nothing are left out.
        /// </summary>
        public static List<KeyValuePair<string, string>> View()
        {
            var view = new List<KeyValuePair<string, string>>
            {
                Part("screen", Shown(Object.FindObjectOfType<FEScreenMan>(), "StartScreen", "GameBoard")),
                Part("popup", Shown(Object.FindObjectOfType<FEPopupMan>())),
            };
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.transform.parent != null && !(b is UIBehaviour)))
            {
                string shows = Shows(b);
                if (shows.Length == 0)
                    continue;
                string type = b.GetType().Name;
                var all = Named(type);
                view.Add(Part(all.Count > 1 ? type + "[" + all.IndexOf(b.gameObject) + "]" : type, shows));
            }
            view.Add(Part("board", string.Join("\n", Engine.Drawn.Where(d => d.Kind == "Label" && d.Text.Length > 0).Select(d => d.Text.TrimEnd()))));
            view.Add(Part("events", string.Join("\n", Engine.Drawn.Where(d => d.Kind == "Box" && d.Text.Length > 0).Select(d => d.Text))));
            view.Add(Part("buttons", string.Join("\n", Engine.Drawn.Where(d => d.Number > 0).Select(d => d.ToString()))));
            return view.Where(p => p.Value.Length > 0 || p.Key == "screen" || p.Key == "popup").ToList();
        }

        static KeyValuePair<string, string> Part(string name, string text) { return new KeyValuePair<string, string>(name, text); }

        static string Shown(MonoBehaviour man, params string[] except)
        {
            if (!man)
                return "";
            return string.Join(" ", man.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(GameObject) && !except.Contains(f.Name))
                .Select(f => (GameObject)f.GetValue(man)).Where(g => g && g.activeSelf).Select(g => g.name));
        }

        static string Shows(MonoBehaviour b)
        {
            var shown = new List<string>();
            foreach (var f in b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object v = f.GetValue(b);
                string text = v is Text t && t && t.gameObject.activeInHierarchy ? t.text : v is InputField i && i ? i.text
                    : v is ToggleGroup g && g ? string.Join(",", Resources.FindObjectsOfTypeAll<Toggle>().Where(x => x.group == g && x.isOn).Select(x => x.name))
                    : null;
                if (text != null)
                    shown.Add(f.Name + "=\"" + text + "\"");
            }
            return string.Join(" ", shown);
        }
    }
}
