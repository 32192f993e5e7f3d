/*
 * Backs a game-creation screen where groups of Unity toggles pick the player count, a difficulty
 * preset and individual rule values, and the choices are remembered in PlayerPrefs between
 * sessions. InitSettings must run first, since it gathers the toggle arrays every other method
 * indexes, then restores the last players, difficulty and custom values. RadioButtonsUpdated reads
 * the toggles into fields, derives player-dependent totals and refreshes the result labels.
 * SetDifficulty and _UpdateDifficulty push preset or saved custom values back into the toggles,
 * and three flags keep these two directions from undoing each other. GetConfigString packs the
 * final values into one tilde-separated string.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateGameValues : MonoBehaviour
{

    /// <summary>
    /// Upper bound for totalDay; the day label shows TotalDays minus totalDay, so it counts the
    /// days left.
    /// </summary>
    public const int TotalDays = 21;

    public InputField GameName;

    private int players;
    private int punks;
    private int maxPunks;
    private int crime;
    private int day;
    /// <summary>
    /// Values last entered under the custom difficulty, written back into the toggles when custom
    /// is selected and persisted under the LAST_CUSTOM_* keys.
    /// </summary>
    private int custom_crime;
    private int custom_day;
    private int custom_punks = 6;
    private int custom_maxPunks = 13;
    /// <summary>
    /// Per-player base values plus the maxPunks and day offsets chosen on the toggles, clamped in
    /// RadioButtonsUpdated.
    /// </summary>
    private int totalMaxPunks;
    private int totalDay;

    private int startingEmergencies;

    private bool supportVehicles;

    public ToggleGroup playersButtons;
    public ToggleGroup difficultyButtons;
    public ToggleGroup punksButtons;
    public ToggleGroup maxPunksButtons;
    public ToggleGroup crimeButtons;
    public ToggleGroup dayButtons;
    public ToggleGroup startingEmergenciesButtons;
    public ToggleGroup supportVehiclesButtons;

    public Text punksResult;
    public Text maxPunksResult;
    public Text crimeResult;
    public Text dayResult;
    public Text startingEmergenciesResult;
    public Text supportVehiclesResult;

    /// <summary>
    /// Each array is parallel to the child toggles of its group, so toggle i selects value i; a
    /// group must not hold more toggles than its array has entries.
    /// </summary>
    private int[] values_players = { 2, 3, 4, 5, 6 };
    private int[] values_punks = { 3, 4, 5, 6, 7, 8, 9, 10 };
    /// <summary>
    /// Offsets added to the per-player base in RadioButtonsUpdated, not absolute counts.
    /// </summary>
    private int[] values_maxPunks = { 2, 1, 0, -1, -2, -3, -4, -5 };
    private int[] values_crime = { 0, 1, 2, 3, 4, 5 };
    /// <summary>
    /// Also offsets, added to the per-player base start day.
    /// </summary>
    private int[] values_day = { 0, 1, 2, 3, 4, 5, 6, 9 };
    private int[] values_startingEmergencies = { 0, 1, 2, 3, 4, 5 };
    private bool[] values_supportVehicles = { true, false };

    private Toggle[] playerToggles;
    private Toggle[] difficultyToggles;
    private Toggle[] punksToggles;
    private Toggle[] maxPunksToggles;
    private Toggle[] crimeToggles;
    private Toggle[] dayToggles;
    private Toggle[] startingEmergenciesToggles;
    private Toggle[] supportVehiclesToggles;

    private string difficulty;

    /// <summary>
    /// While false, RadioButtonsUpdated leaves the difficulty alone even when values change; it is
    /// cleared while presets are applied in code.
    /// </summary>
    private bool allowJumpToCustom = false;
    /// <summary>
    /// Set while SetDifficulty restores custom values one group at a time, so a half-restored state
    /// is not saved as the new custom values.
    /// </summary>
    private bool dontStoreCustoms = false;

    /// <summary>
    /// Set for the whole of RadioButtonsUpdated so a SetDifficulty call made during it does not
    /// overwrite the toggles with the stored custom values.
    /// </summary>
    private bool dontSnapToCustoms = false;

    #region Default Settings
    /// <summary>
    /// Immutable preset for one named difficulty; maxPunks and startDay are offsets matched against
    /// values_maxPunks and values_day.
    /// </summary>
    class DefaultSettings
    {
        public readonly int emergencies;
        public readonly int punks;
        public readonly int maxPunks;
        public readonly int crimeLevel;
        public readonly int startDay;
        public readonly bool supportAllowed;

        public DefaultSettings(int emergencies, int punks, int maxPunks, int crimeLevel, int startDay, bool supportAllowed)
        {
            this.emergencies = emergencies;
            this.punks = punks;
            this.maxPunks = maxPunks;
            this.crimeLevel = crimeLevel;
            this.startDay = startDay;
            this.supportAllowed = supportAllowed;
        }
    }
    #endregion

    #region DefaultConfigs
    /// <summary>
    /// Argument order is emergencies, punks, max-punk offset, crime level, start-day offset,
    /// support allowed; each value must appear in the matching values_ array, or no toggle in that
    /// group is switched on.
    /// </summary>
    DefaultSettings default_rookie = new DefaultSettings(2, 6, 0, 0, 0, true);
    DefaultSettings default_patrol_officer = new DefaultSettings(2, 7, -1, 1, 0, true);
    DefaultSettings default_sergeant = new DefaultSettings(2, 8, -1, 2, 1, true);
    DefaultSettings default_lieutenant = new DefaultSettings(3, 8, -1, 2, 2, false);
    DefaultSettings default_captain = new DefaultSettings(3, 9, -3, 4, 3, false);
    DefaultSettings default_chief = new DefaultSettings(4, 9, -3, 5, 4, false);
    #endregion

    #region Button Values
    public void InitSettings()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so the first game is named "Game #1".
        int index = PlayerPrefs.GetInt("CREATED_GAME_NUMBER");
        allowJumpToCustom = false;

        GameName.text = "Game #" + (index + 1);

        #region Gather toggles
        // Passing true includes inactive children, so toggles hidden at this moment still keep
        // their index.
        playerToggles = playersButtons.GetComponentsInChildren<Toggle>(true);
        difficultyToggles = difficultyButtons.GetComponentsInChildren<Toggle>(true);
        punksToggles = punksButtons.GetComponentsInChildren<Toggle>(true);
        maxPunksToggles = maxPunksButtons.GetComponentsInChildren<Toggle>(true);
        crimeToggles = crimeButtons.GetComponentsInChildren<Toggle>(true);
        dayToggles = dayButtons.GetComponentsInChildren<Toggle>(true);
        startingEmergenciesToggles = startingEmergenciesButtons.GetComponentsInChildren<Toggle>(true);
        supportVehiclesToggles = supportVehiclesButtons.GetComponentsInChildren<Toggle>(true);
        #endregion

        // Reads the toggles' current state into the fields before restored settings change them;
        // allowJumpToCustom is still false, so this cannot flip the difficulty to custom.
        RadioButtonsUpdated();

        string lastDifficulty = PlayerPrefs.GetString("LAST_DIFFICULTY");

        if(PlayerPrefs.HasKey("LAST_CUSTOM_PUNKS"))
        {
            custom_punks = PlayerPrefs.GetInt("LAST_CUSTOM_PUNKS");
            custom_maxPunks = PlayerPrefs.GetInt("LAST_CUSTOM_MAXPUNKS");
            custom_crime = PlayerPrefs.GetInt("LAST_CUSTOM_CRIME");
            custom_day = PlayerPrefs.GetInt("LAST_CUSTOM_DAY");
        }

        if(PlayerPrefs.HasKey("LAST_PLAYERS"))
            players = PlayerPrefs.GetInt("LAST_PLAYERS");
        else
            players = 3;

        // Every toggle is cleared first so exactly one ends up on; a saved count outside 2 to 6
        // leaves them all off.
        foreach(Toggle t in playerToggles) 
            t.isOn = false;
        switch(players)
        {
            case 2:
                    playerToggles[0].isOn = true;
                    break;
            case 3:
                    playerToggles[1].isOn = true;
                    break;
            case 4:
                    playerToggles[2].isOn = true;
                    break;
            case 5:
                    playerToggles[3].isOn = true;
                    break;
            case 6:
                    playerToggles[4].isOn = true;
                    break;
        }

        // A missing key yields an empty string, so a first run starts at patrol_officer and
        // records that choice.
        if(lastDifficulty == null || lastDifficulty == string.Empty)
        {
            lastDifficulty = "patrol_officer";
            PlayerPrefs.SetString("LAST_DIFFICULTY", "patrol_officer");
        }
        difficulty = lastDifficulty;

        foreach(Toggle t in difficultyToggles) 
            t.isOn = false;
        // Cases follow the toggle order rookie to custom; an unrecognised saved name leaves every
        // difficulty toggle off.
        switch(difficulty)
        {
            case "rookie":
                    difficultyToggles[0].isOn = true;
                    break;
            case "patrol_officer":
                    difficultyToggles[1].isOn = true;
                    break;
            case "sergeant":
                    difficultyToggles[2].isOn = true;
                    break;
            case "lieutenant":
                    difficultyToggles[3].isOn = true;
                    break;
            case "captain":
                difficultyToggles[4].isOn = true;
                break;
            case "chief":
                difficultyToggles[5].isOn = true;
                break;
            case "custom":
                difficultyToggles[6].isOn = true;
                break;
        }
        // SetDifficulty reads back the toggle just set and falls back to the saved name if none is
        // on; allowJumpToCustom is only re-enabled after the preset is applied, so applying it is
        // not taken as a custom edit.
        SetDifficulty(difficulty);
        _UpdateDifficulty();
        allowJumpToCustom = true;
    }

    /// <summary>
    /// Advances the counter that InitSettings uses to name the next game.
    /// </summary>
    public void GameCreated()
    {
        int index = PlayerPrefs.GetInt("CREATED_GAME_NUMBER");
        PlayerPrefs.SetInt("CREATED_GAME_NUMBER", index + 1);
    }

    void OnDisable()
    {
        // Flushes this screen's PlayerPrefs writes to disk when the object is disabled.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// If no toggle in a group is on, that field keeps its previous value; if several are on, the
    /// last one wins.
    /// </summary>
    public void RadioButtonsUpdated()
    {
        dontSnapToCustoms = true;
        // Update Players
        for(int i = 0; i < playerToggles.Length; ++i)
        {
            if(playerToggles[i].isOn)
            {
                players = values_players[i];
                PlayerPrefs.SetInt("LAST_PLAYERS", players);
            }
        }
        // Snapshot used to detect an edit below; the player count is not included, so changing it
        // never switches the difficulty to custom.
        int lastPunks = punks;
        int lastMaxPunks = maxPunks;
        int lastCrime = crime;
        int lastDay = day;
        int lastStartingEmergencies = startingEmergencies;
        bool lastSupportVehicles = supportVehicles;
        
        // Update Punks
        for(int i = 0; i < punksToggles.Length; ++i)
        {
            if(punksToggles[i].isOn)
                punks = values_punks[i];
        }

        // Update Extra Punks
        for(int i = 0; i < maxPunksToggles.Length; ++i)
        {
            if(maxPunksToggles[i].isOn)
                maxPunks = values_maxPunks[i];
        }

        // Update Crime Level
        for(int i = 0; i < crimeToggles.Length; ++i)
        {
            if(crimeToggles[i].isOn)
                crime = values_crime[i];
        }

        // Update Start Day
        for(int i = 0; i < dayToggles.Length; ++i)
        {
            if(dayToggles[i].isOn)
                day = values_day[i];
        }

        // Update Starting Emergency Maps
        for(int i = 0; i < startingEmergenciesToggles.Length; ++i)
        {
            if(startingEmergenciesToggles[i].isOn)
                startingEmergencies = values_startingEmergencies[i];
        }

        // Update Support Vehicles
        for(int i = 0; i < supportVehiclesToggles.Length; ++i)
        {
            if(supportVehiclesToggles[i].isOn)
                supportVehicles = values_supportVehicles[i];
        }

        // Update MaxPunks and Start Day based on player count
        switch(players)
        {
            case 2:
                    totalMaxPunks = 14;
                    totalDay = 1;
                    break;
            case 3:
                    totalMaxPunks = 16;
                    totalDay = 8;
                    break;
            case 4:
                    totalMaxPunks = 15;
                    totalDay = 12;
                    break;
            case 5:
                    totalMaxPunks = 14;
                    totalDay = 14;
                    break;
            case 6:
                    totalMaxPunks = 13;
                    totalDay = 15;
                    break;
        }
        // With 3 players the bases are 16 and 8; patrol_officer offsets -1 and 0 give 15 max punks
        // and day 8, shown as 13 days left.
        totalMaxPunks += maxPunks;
        // Clamp example: 6 players with offset -5 and 10 punks gives 13-5=8, raised to 10; a day
        // offset of 9 gives 15+9=24, capped at 21.
        totalDay += day;
        // Clamp MaxPunks based on Punks
        if(totalMaxPunks < punks)
            totalMaxPunks = punks;

        // Clamp Start Day
        if(totalDay > TotalDays)
            totalDay = TotalDays;

        // Store New Custom Settings
        if(difficulty == "custom" && !dontStoreCustoms)
        {
            // Stored only while custom is active and not in the middle of SetDifficulty restoring
            // these same values.
            custom_crime = crime;
            custom_day = day;
            custom_punks = punks;
            custom_maxPunks = maxPunks;
            PlayerPrefs.SetInt("LAST_CUSTOM_PUNKS", custom_punks);
            PlayerPrefs.SetInt("LAST_CUSTOM_MAXPUNKS", custom_maxPunks);
            PlayerPrefs.SetInt("LAST_CUSTOM_CRIME", custom_crime);
            PlayerPrefs.SetInt("LAST_CUSTOM_DAY", custom_day);
        }

        // Any rule change while allowJumpToCustom is true turns the difficulty into custom; the
        // last difficulty toggle is assumed to be custom, matching index 6 in SetDifficulty.
        if(punks != lastPunks
                || maxPunks != lastMaxPunks
                || crime != lastCrime
                || day != lastDay
                || startingEmergencies != lastStartingEmergencies
                || supportVehicles != lastSupportVehicles)
        {
            if(allowJumpToCustom)
            {
                difficulty = "custom";
                difficultyToggles[difficultyToggles.Length - 1].isOn = true;
            }
        }
        dontSnapToCustoms = false;
        _RecalculateValues();
    }

    /// <summary>
    /// Support shows On only with two or fewer players; with more the chosen value is kept but
    /// shown Off, matching what GetConfigString sends.
    /// </summary>
    private void _RecalculateValues()
    {
        punksResult.text = string.Empty + punks;
        maxPunksResult.text = string.Empty + totalMaxPunks;
        crimeResult.text = string.Empty + crime;
        // For example, totalDay 8 shows 13.
        dayResult.text = string.Empty + ((TotalDays - totalDay));
        startingEmergenciesResult.text = string.Empty + startingEmergencies;
        supportVehiclesResult.text = string.Empty + ((players <= 2) && supportVehicles ? "On" : "Off");

        UpdateSupportVehicles();
    }

    /// <summary>
    /// Support vehicles are only selectable with at most two players. With more, every toggle is
    /// disabled and turned off; since RadioButtonsUpdated reads only toggles that are on,
    /// supportVehicles keeps its last value and reappears when the count drops back to two.
    /// </summary>
    private void UpdateSupportVehicles()
    {
        bool supports = players <= 2;

        // allowSwitchOff must be true for the group to be left with no toggle on.
        supportVehiclesButtons.allowSwitchOff = !supports;

        for(int i = 0; i < supportVehiclesToggles.Length; ++i)
        {
            supportVehiclesToggles[i].interactable = supports;

            var state = (supports && values_supportVehicles[i] == supportVehicles);
            if(supportVehiclesToggles[i].isOn != state)
                supportVehiclesToggles[i].isOn = state;
        }
    }

    /// <summary>
    /// Stores and saves the count only; toggles, totals and labels are not updated here.
    /// </summary>
    public void SetPlayers(int count)
    {
        players = count;
        PlayerPrefs.SetInt("LAST_PLAYERS", count);
    }

    public int GetPlayers()
    {
        return players;
    }

    /// <summary>
    /// Fields in order: players, name, punks, totalMaxPunks, crime, totalDay, emergencies, support,
    /// difficulty. Three players on patrol_officer with the default name give "3~Game
    /// #1~7~15~1~8~2~False~patrol_officer".
    /// </summary>
    public string GetConfigString()
    {
        string gameConfig = string.Empty;
        gameConfig += players;
        gameConfig += "~";
        gameConfig += GameName.text;
        gameConfig += "~";
        gameConfig += punks;
        gameConfig += "~";
        gameConfig += totalMaxPunks;
        gameConfig += "~";
        gameConfig += crime;
        gameConfig += "~";
        gameConfig += totalDay;
        gameConfig += "~";
        gameConfig += startingEmergencies;
        gameConfig += "~";
        // C# writes the bool as True or False.
        gameConfig += (supportVehicles && (players <= 2));
        gameConfig += "~";
        gameConfig += difficulty;
        return gameConfig;
    }

    /// <summary>
    /// Moves a preset into the toggles only; the fields change when RadioButtonsUpdated next reads
    /// the toggles. Custom or any unknown name returns without touching anything.
    /// </summary>
    private void _UpdateDifficulty()
    {
        DefaultSettings selected;
        switch(difficulty)
        {
            case "rookie":
                selected = default_rookie;
                break;
            case "patrol_officer":
                selected = default_patrol_officer;
                break;
            case "sergeant":
                selected = default_sergeant;
                break;
            case "lieutenant":
                selected = default_lieutenant;
                break;
            case "captain":
                selected = default_captain;
                break;
            case "chief":
                selected = default_chief;
                break;
            default:
                return;
        }

        // Cleared so that matching the preset values does not count as a user edit that would
        // switch to custom.
        allowJumpToCustom = false;
        for(int i = 0; i < startingEmergenciesToggles.Length; ++i)
        {
            Toggle t = startingEmergenciesToggles[i];
            t.isOn = (selected.emergencies == values_startingEmergencies[i]);
        }

        for(int i = 0; i < punksToggles.Length; ++i)
        {
            Toggle t = punksToggles[i];
            t.isOn = (selected.punks == values_punks[i]);
        }

        for(int i = 0; i < maxPunksToggles.Length; ++i)
        {
            Toggle t = maxPunksToggles[i];
            t.isOn = (selected.maxPunks == values_maxPunks[i]);
        }

        for(int i = 0; i < crimeToggles.Length; ++i)
        {
            Toggle t = crimeToggles[i];
            t.isOn = (selected.crimeLevel == values_crime[i]);
        }

        for(int i = 0; i < dayToggles.Length; ++i)
        {
            Toggle t = dayToggles[i];
            t.isOn = (selected.startDay == values_day[i]);
        }

        for(int i = 0; i < supportVehiclesToggles.Length; ++i)
        {
            Toggle t = supportVehiclesToggles[i];
            t.isOn = (selected.supportAllowed == values_supportVehicles[i]);
        }
        allowJumpToCustom = true;
    }

    /// <summary>
    /// The parameter is only a fallback: whichever difficulty toggle is on overrides it, with later
    /// indexes winning if several are on.
    /// </summary>
    public void SetDifficulty(string difficulty)
    {
        if(difficultyToggles[0].isOn)
            difficulty = "rookie";
        if(difficultyToggles[1].isOn)
            difficulty = "patrol_officer";
        if(difficultyToggles[2].isOn)
            difficulty = "sergeant";
        if(difficultyToggles[3].isOn)
            difficulty = "lieutenant";
        if(difficultyToggles[4].isOn)
            difficulty = "captain";
        if(difficultyToggles[5].isOn)
            difficulty = "chief";
        if(difficultyToggles[6].isOn)
            difficulty = "custom";
        this.difficulty = difficulty;

        PlayerPrefs.SetString("LAST_DIFFICULTY", difficulty);

        // For custom this changes nothing, which is why the saved custom values are restored below
        // instead.
        _UpdateDifficulty();
        // Skipped inside RadioButtonsUpdated, which selects custom itself after a user edit;
        // restoring saved values then would undo that edit. Only punks, max-punk offset, crime and
        // day are restored; emergencies and support keep their current toggles.
        if(difficulty == "custom" && !dontSnapToCustoms)
        {
            dontStoreCustoms = true;
            for(int i = 0; i < punksToggles.Length; ++i)
            {
                Toggle t = punksToggles[i];
                if(custom_punks == values_punks[i])
                    t.isOn = true;
                else
                    t.isOn = false;
            }

            for(int i = 0; i < maxPunksToggles.Length; ++i)
            {
                Toggle t = maxPunksToggles[i];
                if(custom_maxPunks == values_maxPunks[i])
                    t.isOn = true;
                else
                    t.isOn = false;
            }

            for(int i = 0; i < crimeToggles.Length; ++i)
            {
                Toggle t = crimeToggles[i];
                if(custom_crime == values_crime[i])
                    t.isOn = true;
                else
                    t.isOn = false;
            }

            for(int i = 0; i < dayToggles.Length; ++i)
            {
                Toggle t = dayToggles[i];
                if(custom_day == values_day[i])
                    t.isOn = true;
                else
                    t.isOn = false;
            }
            dontStoreCustoms = false;
        }
    }
    #endregion
}
