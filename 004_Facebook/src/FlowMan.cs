using UnityEngine;
using System.Collections;

using Facebook.Unity;

#if PARSE
using Parse;
#endif

public class FlowMan : MonoBehaviour
{
    [Header("Screens & Popups")]
	public FEScreenMan ScreenMan;
	public FEPopupMan PopupMan;
    
	[Header("Online Version")]
    public HardCoreVersionChecker VersionChecker;

    [MinValueAttribute(0)]
    public int OnlineVersion = 1;

    [Range(0, 5)]
    public float VerifyingPopupAfter;

    [Range(0, 5)]
    public float VerifyingPopupMinTime = 1;
    
	[Header("Online Details")]
	public UnityEngine.UI.Toggle KeepMeSignedInToggle;

	public Offline_Precinct offlineGame;
	public Online_Precinct onlineGame;
	public Precinct_UnityRender render;

	public CreateGameValues CreateGameValues;
	public InviteValues InviteValues;
	public AccountDetails AccountDetails;
	public SignInValues SignInValues;
	public ParseInterface ParseInterface;

    private ILoginResult FB_LoginResult;
    private FacebookBehaviour facebook;
    private FacebookBehaviour Facebook { get { if (!facebook) { facebook = GetComponent<FacebookBehaviour>(); if (!facebook) { facebook = new GameObject("Facebook", typeof(FacebookBehaviour)).GetComponent<FacebookBehaviour>(); } } return facebook; } }

    private enum Callback { NONE, SIGNIN_SUCCESS, SIGNIN_FAIL, CREATE_FAIL_ACCOUNT_EXISTS, CREATE_FAIL_BAD_EMAIL, AUTOLOGIN_FAIL, CREATE_GAME_SUCCESS, CREATE_GAME_FAIL, ACCEPT_INVITE_SUCCESS, ACCEPT_INVITE_FAIL, ACCEPT_INVITE_FULL, CREATE_OFFLINE_PART2, RESUME_ONLINE_PART2 }

    private Callback asyncCallback;

    public enum OnlinePhase { None, Entering, Presenting }

    private OnlinePhase onlineGamePhase;
    public bool IsSignedIn { get { return isSignedIn; } }
    bool isOnline, isSignedIn;

	bool onlineMode;
	public bool OnlineMode { get { return onlineMode; } }

	string licensePlate;

    bool delayFrame;

	// Use this for initialization
	void Awake ()
	{
		asyncCallback = Callback.NONE;

        KeepMeSignedInToggle.isOn = KeepMeSignedIn;

		onlineMode = false;
	}

    bool useFacebookLogin { get { return bool.Parse(PlayerPrefs.GetString("USE_FACEBOOK_LOGIN", false.ToString())); } set { PlayerPrefs.SetString("USE_FACEBOOK_LOGIN", value.ToString()); } }
    bool KeepMeSignedIn { get { return bool.Parse(PlayerPrefs.GetString("OPTIONS_KeepSignedIn", false.ToString())); } set { PlayerPrefs.SetString("OPTIONS_KeepSignedIn", value.ToString()); } }

    public void ClickedOnlineGame()
	{
        CheckOnlineVersion();
	}

    private void CheckOnlineVersion()
    {
        VersionChecker.FindVersion();
        StartCoroutine(WaitForOnlineVersion(TestOnlineVersion));
    }
    
    private IEnumerator WaitForOnlineVersion(System.Action continueWith)
    {
        var showPopupTime = Time.time + VerifyingPopupAfter;
        var hidePopupTime = default(float?);

        while(VersionChecker.Status == HardCoreVersionChecker.CheckStatus.InProgress)
        {
            if (Time.time >= showPopupTime)
            {
                HardCore.Debug.Log(Precinct.Channels.FlowMan, "Showing OnlineVersionVerification");
                PopupMan.SetScreen(PopupMan.Popup_OnlineVersionVerification);
                hidePopupTime = Time.time + VerifyingPopupMinTime;
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        while(VersionChecker.Status == HardCoreVersionChecker.CheckStatus.InProgress || (hidePopupTime.HasValue && hidePopupTime.HasValue && hidePopupTime.Value > Time.time))
        {
            HardCore.Debug.Log(Precinct.Channels.FlowMan, () => string.Format( "Waiting for OnlineVersionVerification ({0}) ({1:0.000} vs {2})", VersionChecker.Status, Time.time, hidePopupTime.HasValue ? hidePopupTime.Value.ToString("0.000") : "Null" ));
            yield return new WaitForEndOfFrame();
        }

        PopupMan.SetScreen(null);
        continueWith();
    }

    private void TestOnlineVersion()
    {
        if (VersionChecker.Status == HardCoreVersionChecker.CheckStatus.Success && VersionChecker.Version.HasValue)
        {
            if (OnlineVersion >= VersionChecker.Version.Value)
            {
                EnterOnlineMode();
            }
            else
            {
                ShowPopup_OnlineGameBlocked_VersionOld();
            }
        }
        else
        {
            ShowPopup_OnlineGameBlocked_VersionError();
        }
    }

    private void ShowPopup_OnlineGameBlocked_VersionError()
    {
        var message = string.Format("{0}: Error testing online version ({1}) vs ({2}:{3})!", GetType().FullName, this.OnlineVersion, VersionChecker.Status,( VersionChecker.Version.HasValue ? VersionChecker.Version.ToString() : "Null" ));

        HardCore.Debug.Warning(message);

        PopupMan.SetScreen(PopupMan.Popup_OnlineVersionError);
    }

    private void ShowPopup_OnlineGameBlocked_VersionOld()
    {
        var message = string.Format("{0}: Error testing online version ({1}) vs ({2}:{3})!", GetType().FullName, this.OnlineVersion, VersionChecker.Status, VersionChecker.Version.HasValue ? VersionChecker.Version.ToString() : "Null");

        HardCore.Debug.Warning(message);

        PopupMan.SetScreen(PopupMan.Popup_OnlineVersionUpdateNeeded);
    }

	void EnterOnlineMode()
	{
		onlineMode = true;

		if(!isSignedIn)
		{
            if (KeepMeSignedIn)
            {
                if (useFacebookLogin)
                {
                    if (FB.IsLoggedIn)
                    {
                        #if PARSE
                        if (ParseUser.CurrentUser != null)
                        {
                            //  (this is the automatic case of Facebook logged in, and Parse logged in)
                            asyncCallback = Callback.SIGNIN_SUCCESS;
                        }
                        else
                        #endif
                        {
                            //  CACHED facebook login, not parse
                            _GetMyFacebookName(_FaceBookNameCachedSession);
                        }
                    }
                    else
                    {
                        SignInWithFacebook();
                    }
                }
                else
                {
                    #if PARSE
                    //  cached Parse login
                    PopupMan.SetScreen(PopupMan.Popup_SigningIn);
                    string e = PlayerPrefs.GetString("SIGNIN_EMAIL");
                    string p = PlayerPrefs.GetString("SIGNIN_PASSWORD");
                    ParseInterface.SignIn(e, p,
                        () => { asyncCallback = Callback.SIGNIN_SUCCESS; },
                        () => { asyncCallback = Callback.AUTOLOGIN_FAIL; }
                    );
                    #else
                    ScreenMan.SetScreen(ScreenMan.Screen_SignIn);
                    #endif
                }
            }
            else
            {
                ScreenMan.SetScreen(ScreenMan.Screen_SignIn);
            }
		}
		else
		{
			//  a signed-in play online button
			ScreenMan.SetScreen(ScreenMan.Screen_ChooseOnlineGame);
		}
	}

    public OnlinePhase OnlineGamePhase
    {
        get
        {
            return onlineGamePhase;
        }
    }

    public void OnlineGameEnter()
    {
        onlineGamePhase = OnlinePhase.Entering;
    }

	public void StartPresentation()
	{
		if(onlineGamePhase == OnlinePhase.Entering)
		{
            onlineGamePhase = OnlinePhase.Presenting;
		}
	}

    public void NoEvents()
    {
        onlineGamePhase = OnlinePhase.None;
    }

	public void EndPresentation()
	{
		if(onlineGamePhase == OnlinePhase.Presenting)
		{
            onlineGamePhase = OnlinePhase.None;

			//	can we get a current case up to the LP?
			onlineGame.RefreshFullState();
		}
	}

	public void ChoosePolicePhase()
	{
        onlineGamePhase = OnlinePhase.None;
        if (onlineMode)
        {
            //	can we get a current case up to the LP?
            onlineGame.RefreshFullState();
        }
	}

	public void ForceOnlineReload()
	{
        onlineGamePhase = OnlinePhase.None;
        if (onlineMode)
        {
            //	needed sometimes for manual force-reloads
            onlineGame.RefreshFullState();
        }
	}

    const float MAX_SAVE_PERIOD = 5f;
    
	// Update is called once per frame
	void Update ()
	{
        if(!delayFrame && asyncCallback != Callback.NONE)
        {
            delayFrame = true;
            return;
        }
        delayFrame = false;

		switch(asyncCallback)
		{
		case Callback.SIGNIN_SUCCESS:
			_cb_SigninSuccess ();
			break;
		case Callback.SIGNIN_FAIL:
			_cb_SigninFail ();
			break;
		case Callback.CREATE_FAIL_ACCOUNT_EXISTS:
			_cb_CreateFailInUse ();
			break;
		case Callback.CREATE_FAIL_BAD_EMAIL:
			_cb_CreateFailBadEmail ();
			break;
		case Callback.AUTOLOGIN_FAIL:
			_cb_AutoLoginFail ();
			break;
		case Callback.CREATE_GAME_SUCCESS:
			_cb_CreateOnlineSuccess ();
			break;
		case Callback.CREATE_GAME_FAIL:
			_cb_CreateOnlineFail ();
			break;
		case Callback.ACCEPT_INVITE_SUCCESS:
			_cb_AcceptInviteSuccess ();
			break;
		case Callback.ACCEPT_INVITE_FAIL:
			_cb_AcceptInviteFail ();
			break;
		case Callback.ACCEPT_INVITE_FULL:
			_cb_AcceptInviteFull ();
			break;
		case Callback.CREATE_OFFLINE_PART2:
			_cb_CreateOfflinePart2 ();
			break;
		case Callback.RESUME_ONLINE_PART2:
			_cb_ResumeOnlinePart2 ();
			break;
		}
		asyncCallback = Callback.NONE;
	}

	void OnApplicationQuit() {
        isQuitting = true;
        Save(SaveReason.ApplicationQuit);
    }

    void _FacebookNameIs(string name)
    {
        Debug.Log("signing in with facebook via parse");
#if PARSE
		ParseInterface.SignInWithFacebook(FB_LoginResult.AccessToken.UserId, FB_LoginResult.AccessToken.TokenString, name,
		     () => { asyncCallback = Callback.SIGNIN_SUCCESS; },
		     () => { asyncCallback = Callback.SIGNIN_FAIL; }
		);
#endif
    }

    OfflineGameButton offlineButtonControllingDelete;
    OnlineGameButton onlineButtonControllingDelete;
    public void DeleteDialog(OfflineGameButton buttonControllingDelete)
    {
        PopupMan.SetScreen(PopupMan.Popup_Delete);
        offlineButtonControllingDelete = buttonControllingDelete;
        onlineButtonControllingDelete = null;
    }

    public void DeleteDialog(OnlineGameButton buttonControllingDelete)
    {
        PopupMan.SetScreen(PopupMan.Popup_Delete);
        offlineButtonControllingDelete = null;
        onlineButtonControllingDelete = buttonControllingDelete;
    }

    public void ConfirmDelete()
    {
        PopupMan.SetScreen(null);
        if (offlineButtonControllingDelete)
            offlineButtonControllingDelete.DeleteConfirmed();
        else
            onlineButtonControllingDelete.DeleteConfirmed();
    }

    public void CancelDelete()
    {
        PopupMan.SetScreen(null);
    }

    public void ClickedPNPGame()
	{
        onlineMode = false;
		if(PlayerPrefsFileSystem.GetSavedFiles().Count > 0)
			ScreenMan.SetScreen (ScreenMan.Screen_ChoosePNPGame);
        else
            ClickedCreatePNPGame();
	}

    public void ClickedCreatePNPGame()
    {
        CreateGameValues.InitSettings();
        ScreenMan.SetScreen(ScreenMan.Screen_CreateGame);
    }

	public void ClickedCreateOnlineGame()
	{
        CreateGameValues.InitSettings();
		ScreenMan.SetScreen (ScreenMan.Screen_CreateGame);
	}

	public void SignIn()
	{
		useFacebookLogin = false;

        string e = SignInValues.GetEmail ();
        string p = SignInValues.GetPassword ();
        if(KeepMeSignedIn)
        {
            PlayerPrefs.SetString("SIGNIN_EMAIL", e);
            PlayerPrefs.SetString("SIGNIN_PASSWORD", p);
        }

#if PARSE
		ParseInterface.SignIn (e, p,
			() => { asyncCallback = Callback.SIGNIN_SUCCESS; },
			() => { asyncCallback = Callback.SIGNIN_FAIL; });
#endif

		PopupMan.SetScreen (PopupMan.Popup_SigningIn);
	}

	public void SignInWithFacebook()
	{
		useFacebookLogin = true;

        Debug.Log("I'm already logged in: " + FB.IsLoggedIn);
        if (FB.IsInitialized)
        {
            Debug.Log("signing in with facebook: " + FacebookSettings.AppLabels[FacebookSettings.SelectedAppIndex]);
            PopupMan.SetScreen(PopupMan.Popup_SigningIn);
            string[] readPermissions = new string[] { "user_about_me", "public_profile" };
            Facebook.LogIn((success, error, result) =>
            {
                if (success)
                {
                    FB_LoginResult = result;
                    _GetMyFacebookName(_FacebookNameIs);
                }
                else
                {
                    PopupMan.SetScreen(null);
                    Debug.Log("Could not log in to Facebook: " + error);
                }
            }, readPermissions);
        }
        else
            Debug.Log("Facebook is not initialized");
	}
		
	void _cb_SigninSuccess()
	{
		isSignedIn = true;

		PopupMan.SetScreen (null);
		ScreenMan.SetScreen (ScreenMan.Screen_ChooseOnlineGame);
	}

	void _cb_SigninFail()
    {
        PopupMan.SetScreen (PopupMan.Popup_CreateAccount);
    }

    void _cb_CreateFailInUse()
    {
        PopupMan.SetScreen(PopupMan.Popup_CouldNotCreateInUse);
    }

    void _cb_CreateFailBadEmail()
    {
        PopupMan.SetScreen(PopupMan.Popup_CouldNotCreateBadEmail);
    }

    void _cb_AutoLoginFail()
    {
        //  just go back to login screen
        PopupMan.SetScreen(null);
        ScreenMan.SetScreen(ScreenMan.Screen_SignIn);
    }

    public void Button_CreateNewAccount()
    {
        AccountDetails.SetDetails(SignInValues.GetEmail(), SignInValues.GetPassword());
        PopupMan.SetScreen(PopupMan.Popup_CreateAccountDetails);
    }

    public void Button_CreateNewAccountDetailsAreConfirmed()
    {
		PopupMan.SetScreen (PopupMan.Popup_SigningIn);
#if PARSE
		ParseInterface.CreateAccount(SignInValues.GetEmail(), SignInValues.GetDisplayName(), SignInValues.GetPassword(),
			() => { asyncCallback = Callback.SIGNIN_SUCCESS; },
            () => { asyncCallback = Callback.CREATE_FAIL_ACCOUNT_EXISTS; },
            () => { asyncCallback = Callback.CREATE_FAIL_BAD_EMAIL; }
		);
#endif
    }

    public void Button_CancelSignIn()
    {
        PopupMan.SetScreen(null);
    }
    
	public void SignOut()
	{
		if (useFacebookLogin)
		{
            Facebook.SignOut();
		}
		ParseInterface.SignOut();
        PlayerPrefs.DeleteKey("SIGNIN_PASSWORD");
        isSignedIn = false;

        ScreenMan.SetScreen (ScreenMan.Screen_SignIn);

		useFacebookLogin = false;
	}

    public void ToggleKeepMeSignedIn()
    {
        KeepMeSignedIn = KeepMeSignedInToggle.isOn;
    }

	public void LoadGame(int saveFileIndex, string data, string events, string clientCustodian, string serverCustodian)
	{
		render.Init ();
        ScreenMan.SetScreen(ScreenMan.Screen_Gameplay);
		offlineGame.Load (saveFileIndex, data, events, clientCustodian, serverCustodian);
	}

	public void JoinGame()
	{
		PopupMan.SetScreen (PopupMan.Popup_AcceptingInvite);
		render.Init ();
		licensePlate = InviteValues.GetInviteCode ().ToUpper ();
#if PARSE
		ParseInterface.AcceptInvite (licensePlate,
			() => { asyncCallback = Callback.ACCEPT_INVITE_SUCCESS; },
			() => { asyncCallback = Callback.ACCEPT_INVITE_FAIL; },
			() => { asyncCallback = Callback.ACCEPT_INVITE_FULL; }
		);
#endif
	}

	public void CreateGame()
	{
		if(onlineMode)
			_CreateOnlineGame ();
		else
			_CreateOfflineGame ();
	}

	void _CreateOfflineGame()
	{
		CreateGameValues.GameCreated ();
		PopupMan.SetScreen (PopupMan.Popup_CreatingGame);
		asyncCallback = Callback.CREATE_OFFLINE_PART2;
	}

	void _cb_CreateOfflinePart2()
	{
		render.Init ();
		offlineGame.Create (CreateGameValues.GetConfigString ());
		ScreenMan.SetScreen (ScreenMan.Screen_Gameplay);
        PopupMan.SetScreen(null);
	}

	void _CreateOnlineGame()
	{
		CreateGameValues.GameCreated ();
		PopupMan.SetScreen (PopupMan.Popup_CreatingGame);
		render.Init ();
#if PARSE
		ParseInterface.CreateOnlineGame (CreateGameValues.GetConfigString (), CreateGameValues.GetPlayers(),(string licensePlate) => {
			this.licensePlate = licensePlate.ToUpper();
			asyncCallback = Callback.CREATE_GAME_SUCCESS;
		},
			() => { asyncCallback = Callback.CREATE_GAME_FAIL; }
		);
#endif
	}

	void _cb_CreateOnlineSuccess()
	{
		_NewOnlineGame (licensePlate.ToUpper ());
		PopupMan.SetScreen (PopupMan.Popup_Connecting);
	}

	void _cb_CreateOnlineFail()
	{
		PopupMan.SetScreen (PopupMan.Popup_CreateGameFail);
	}

	void _cb_AcceptInviteSuccess()
	{
		_NewOnlineGame (licensePlate.ToUpper ());
		PopupMan.SetScreen (PopupMan.Popup_Connecting);
	}

	void _cb_AcceptInviteFail()
	{
		PopupMan.SetScreen (PopupMan.Popup_AcceptInviteFail);
	}

	void _cb_AcceptInviteFull()
	{
		PopupMan.SetScreen (PopupMan.Popup_AcceptInviteFull);
	}

	public void ExitGame()
	{
        Save(isQuitting ? SaveReason.ApplicationQuit : SaveReason.ExitGame);

		if(onlineMode)
			onlineGame.Quit ();
		else
			offlineGame.Quit ();
    
        onlineMode = false;
        ScreenMan.SetScreen(ScreenMan.Screen_MainMenu);
        
        //  user voluntarily left game - dont show regular disconnected mode
        if (PopupMan.IsInDisconnectMode())
            PopupMan.SetScreen(null);
	}
    
    public void Disconnected()
    {
        if (ScreenMan.IsInGameMode() && !PopupMan.IsInDisconnectMode())
        {
            Save(SaveReason.Disconnected);
            PopupMan.SetScreen(PopupMan.Popup_Disconnected);
            isOnline = false;
        }
    }

    bool isQuitting = false;
    float lastSaveTime;

    public enum SaveReason
    {
        ExitGame,
        ApplicationQuit,
        Disconnected,
        Frequent
    }

    public void Save(SaveReason reason)
    {
        if (reason == SaveReason.Frequent && Time.time < lastSaveTime + MAX_SAVE_PERIOD)
        {
            return;
        }
        lastSaveTime = Time.time;

		if(!onlineMode)
			offlineGame.Save ();
		else
			onlineGame.Save ();
    }

	public void ForgotPassword()
	{
		string e = SignInValues.GetEmail ();

#if PARSE
		ParseInterface.ForgotPassword (e);
#endif

		PopupMan.SetScreen (PopupMan.Popup_LostPassword);
	}

	public void Button_OKForgotPassword()
	{
		PopupMan.SetScreen (null);
	}

	public string GetLicensePlate()
	{
		if(!onlineMode)
			return null;
		return licensePlate.ToUpper ();
	}

    public void Button_CancelCreateGame()
    {
        PopupMan.SetScreen(null);
    }

	void _ContinueOnlineGame(string licensePlate)
	{
#if PARSE
		if(onlineGame.Continue (licensePlate.ToUpper(), ParseInterface.GetParseID()))
		{
			onlineGame.JoinOldToYouOnlineGame (licensePlate.ToUpper());
		}
		else
		{
			onlineGame.JoinNewToYouOnlineGame (licensePlate.ToUpper());
		}
#endif
	}

	void _NewOnlineGame(string licensePlate)
	{
#if PARSE
		onlineGame.Create (ParseInterface.GetParseID());
		onlineGame.JoinNewToYouOnlineGame (licensePlate.ToUpper());
#endif
	}

	public void GameReadyToInitialize()
	{
		ScreenMan.SetScreen (ScreenMan.Screen_Gameplay);

		//  have to mask the ugly initial rendering
		PopupMan.SetScreen (onlineGamePhase == OnlinePhase.Entering ? PopupMan.Popup_Loading : null);
	}

	public void GameReadyToRender()
	{
		ScreenMan.SetScreen (ScreenMan.Screen_Gameplay);
		PopupMan.SetScreen (null);
	}

    public void ResumeOnlineGame(string licensePlate)
    {
		this.licensePlate = licensePlate.ToUpper ();
        render.Init();
        PopupMan.SetScreen(PopupMan.Popup_Connecting);
        asyncCallback = Callback.RESUME_ONLINE_PART2;
    }

    void _cb_ResumeOnlinePart2()
    {
		_ContinueOnlineGame (licensePlate);
    }

	public void PhotonTimeOut()
	{
		PopupMan.SetScreen (PopupMan.Popup_PhotonFail);
	}

// Queries Facebook Gaming Graph for a users name
    delegate void ReturnFacebookName(string name);
    ReturnFacebookName myCB;
    void _GetMyFacebookName(ReturnFacebookName callback)
    {
        myCB = callback;
        FB.API("me?fields=name",HttpMethod.GET,_GetMyFacebookNameCallback);
    }
    void _GetMyFacebookNameCallback(IGraphResult result)
    {
        if (result.Cancelled || result.Error != null)
            myCB(null);
        else
        { 
            string name = result.ResultDictionary["name"] as string;
            string[] nameParts = name.Split(' ');
            string withQualifiedLastName;
            if (nameParts.Length > 1)
                withQualifiedLastName = nameParts[0] + " " + nameParts[1].ToCharArray()[0] + ".";
            else
                withQualifiedLastName = nameParts[0];
            myCB(withQualifiedLastName);
        }
    }
// if I didn't EXPLICITLY log in to facebook just now, but instead used my cached session, then
// still get name, and use cached session to sign in
    void _FaceBookNameCachedSession(string name)
    {
        ParseInterface.SignInWithFacebook(AccessToken.CurrentAccessToken, name,
            () => { asyncCallback = Callback.SIGNIN_SUCCESS; },
            () => { asyncCallback = Callback.AUTOLOGIN_FAIL; }
        );
    }

    public void ForceReconnect()
    {
        Debug.Log("Reconnect requested...");
        if (isOnline)
            Debug.Log(".. ignored, because I'm just about reconnected");
        else
            onlineGame.ForceReconnect();
    }

    public void IAmConnected()
    {
        isOnline = true;
    }
}
