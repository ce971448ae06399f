/*
 * Runs the splash screen and loads remote configuration before the game starts. Start fades the
 * screen and activates the Blackboard. Update counts down `length` seconds and then starts
 * achievements, followed by TweaksManager. If TweaksManager initializes, the game params are
 * copied from its values and saved. Then two remote definition URLs are checked in sequence, and
 * any newer JSON is downloaded and stored. Finish fades the screen back and loads the tutorial
 * track or the main menu, and the `finishing` flag stops late callbacks from acting after that.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;

public class Splash : MonoBehaviour {
  public Fader fader;

  public float length;
  private float time;

  /// <summary>
  /// Fades out over one second and starts the countdown that Update uses to delay initialization.
  /// </summary>
  private void Start () {
    fader.Fade(Fader.FadeType.FadeOut, 1);

    time = length;

    Blackboard b = Blackboard.Instance;
    b.gameObject.SetActive(true);
  }

  /// <summary>
  /// Init is called once: the inner test passes only on the frame the countdown crosses zero, and
  /// after that the outer `time &gt; 0` test fails.
  /// </summary>
  private void Update () {
    if (time > 0) {
      time -= Time.deltaTime;

      if (time <= 0) {
        AchievementsManager.Init(() => {
          Init();
        });
      }
    }
  }

  private LoadingPopUp miniLoadingPopUp;
  /// <summary>
  /// Set when TweaksManager reports success; the five-second watchdog in Init checks it to decide
  /// whether the connection stalled.
  /// </summary>
  private bool updatingFuseboxxData;
  /// <summary>
  /// Set by Finish, and early by the debug error path, so callbacks that arrive later do nothing.
  /// </summary>
  private bool finishing;
  /// <summary>
  /// Shows the loading pop-up that Finish dismisses, then starts TweaksManager. If neither the
  /// success callback has started nor anything has begun finishing within five seconds, the
  /// watchdog logs and calls Finish itself.
  /// </summary>
  private void Init () {
    miniLoadingPopUp = TRN2Utils.ShowMiniLoadingPopUp("Updating");

    TweaksManager.Initialize(OnTweaksManagerInitFinished, OnTweaksManagerInitError);

    TRN2Utils.DoAfterSeconds(this, 5, () => {
      if(!updatingFuseboxxData && !finishing) {
        Debug.LogError("Unable to connect to fuseboox");
        Finish();
      }
    });
  }

  private void OnTweaksManagerInitFinished() {
    // `this != null` uses Unity's overloaded comparison, which is false once the component is
    // destroyed, so a callback arriving after a scene change is ignored.
    if(this != null && !finishing){
      updatingFuseboxxData = true;
      UpdateGameParams();
      // The checks are chained: vehicle specs are checked only after the career check completes,
      // whether it succeeded or failed, and Finish runs after both.
      CheckUpdates ("careerURLKey", Blackboard.Instance.saveGame.careerURL, (_data, _url) => {
        UpdateVersion<CareerDef>(_data, _url, ref Blackboard.Instance.saveGame.careerURL, DataStore.persistentDataPath + "/careerDef.json", ref Blackboard.Instance.careerDef);
      }, () => {
        CheckUpdates ("vehicleSpecsURLKey", Blackboard.Instance.saveGame.vehicleSpecsURL, (_data, _url) => {
          UpdateVersion<VehicleSpecs>(_data, _url, ref Blackboard.Instance.saveGame.vehicleSpecsURL, DataStore.persistentDataPath + "/vehicleSpecs.json", ref Blackboard.Instance.vehicleSpecs);
        }, () => {
          Finish();
        });
      });
    }
  }

  /// <summary>
  /// Deserializes the downloaded JSON, writes it to `_path`, records the new URL in the save game
  /// and saves it, and only then replaces the in-memory definition. If parsing yields null, the
  /// stored URL is left unchanged, so the next launch sees the URL as new and downloads it again.
  /// </summary>
  private void UpdateVersion<T>(string _data, string _url, ref string _saveGameURL, string _path, ref T _ref){
    Debug.Log ("New " + _path + " vesion found: " + _url);

    T definition = JsonReader.Deserialize<T>(_data);
    if(definition != null) {
      DataStore.Save<T> (definition, _path);

      _saveGameURL = _url;
      Blackboard.Instance.Save();
      _ref = definition;
    } else {
      Debug.LogError ("Cannot parse json");
    }
  }

  /// <summary>
  /// Requests a download only when the configured URL is non-null, non-empty, not "0" and different
  /// from the stored one. `_onCheckDone` is called in every case: after the success handler, after
  /// an HTTP error, or immediately when no download is needed.
  /// </summary>
  private void CheckUpdates( string _urlKey, string _currentURL, System.Action<string, string> _onNewURLGet, System.Action _onCheckDone){
    string url = TweaksManager.GetGameConfigurationValue(_urlKey);
    if(url != _currentURL && url != null && url != string.Empty && url != "0"){
      HTTP.Request request = new HTTP.Request("GET", url);
      HTTPRequest.DoRequest(request, (HTTP.Request _r)=>{
        _onNewURLGet(_r.response.Text, url);
        _onCheckDone();
      }, (int _s, int _c, string _m) => {
        Debug.LogError ("Error getting settings:" + _m);
        _onCheckDone();
      });
    }
    else {
      _onCheckDone();
    }
  }

  private void OnTweaksManagerInitError(string _error) {
    if (this != null && !finishing) {
      // Debug builds set `finishing` before showing the pop-up, so the watchdog cannot also call
      // Finish while the message is on screen.
      if (Debug.isDebugBuild) {
        finishing = true;
        TRN2Utils.ShowInfoPopUp("Unable to initialize fuseboxx: " + _error, () => {
          Finish();
        });
      } else {
        Finish();
      }
    }
  }

  /// <summary>
  /// Each Parse call leaves its field unchanged when the key is missing or cannot be parsed, so the
  /// current params act as defaults. The merged result is written to gameParams.json.
  /// </summary>
  private void UpdateGameParams(){
    GameParams gParams = Blackboard.Instance.gameParams;

    ParseFloat(TweaksManager.GetGameConfigurationValue("rechargingSpeed"), ref gParams.rechargingSpeed);
    ParseInt(TweaksManager.GetGameConfigurationValue("fuelCells"), ref gParams.fuelCells);

    ParseFloat(TweaksManager.GetGameConfigurationValue("multiplayerRechargingSpeed"), ref gParams.multiplayerRechargingSpeed);
    ParseInt(TweaksManager.GetGameConfigurationValue("multiplayerFuelCells"), ref gParams.multiplayerFuelCells);

    ParseBool(TweaksManager.GetGameConfigurationValue("refillCostByIAP"), ref gParams.refillCostByIAP);
    ParseInt(TweaksManager.GetGameConfigurationValue("refillCostInDiamonds"), ref gParams.refillCostInDiamonds);

    ParseBool(TweaksManager.GetGameConfigurationValue("remotelyDisabledAds"), ref gParams.remotelyDisabledAds);
    ParseInt(TweaksManager.GetGameConfigurationValue("sessionsPerAd"), ref gParams.sessionsPerAd);

    ParseInt(TweaksManager.GetGameConfigurationValue("bestCoinsValue"), ref gParams.bestCoinsValue);
    ParseInt(TweaksManager.GetGameConfigurationValue("bestDiamondsValue"), ref gParams.bestDiamondsValue);
    ParseInt(TweaksManager.GetGameConfigurationValue("coinspack0"), ref gParams.coinspack0);
    ParseInt(TweaksManager.GetGameConfigurationValue("coinspack1"), ref gParams.coinspack1);
    ParseInt(TweaksManager.GetGameConfigurationValue("coinspack2"), ref gParams.coinspack2);
    ParseInt(TweaksManager.GetGameConfigurationValue("coinspack3"), ref gParams.coinspack3);
    ParseInt(TweaksManager.GetGameConfigurationValue("coinspack4"), ref gParams.coinspack4);
    ParseInt(TweaksManager.GetGameConfigurationValue("coins2pack0"), ref gParams.coins2pack0);
    ParseInt(TweaksManager.GetGameConfigurationValue("coins2pack1"), ref gParams.coins2pack1);
    ParseInt(TweaksManager.GetGameConfigurationValue("coins2pack2"), ref gParams.coins2pack2);
    ParseInt(TweaksManager.GetGameConfigurationValue("coins2pack3"), ref gParams.coins2pack3);
    ParseInt(TweaksManager.GetGameConfigurationValue("coins2pack4"), ref gParams.coins2pack4);

    // Expects "hour:minutes". For example, "18:30" gives hour 18 and minutes 30, and "18" gives
    // hour 18 and minutes 0.
    string dailyRacesStartTimeStr = TweaksManager.GetGameConfigurationValue("dailyRacesStartTime");
    if(dailyRacesStartTimeStr != null) {
      string[] dailyRacesStartTimes = dailyRacesStartTimeStr.Split(':');
      ParseInt(dailyRacesStartTimes[0], ref gParams.dailyRacesStartTimeHour);
      ParseInt(dailyRacesStartTimes.Length > 1 ? dailyRacesStartTimes[1] : "0", ref gParams.dailyRacesStartTimeMinutes);
    }

    ParseInt(TweaksManager.GetGameConfigurationValue("gachaMachinePrice"), ref gParams.gachaMachinePrice);
    // When the array is present, it replaces the old one entirely. Any element that fails to parse
    // stays 0, the default of the new array.
    System.Collections.ArrayList gachaSeq = TweaksManager.GetGameConfigurationArray("gachaRewardSequence");
    if(gachaSeq != null) {
      gParams.gachaRewardSequence = new int[gachaSeq.Count];
      for(int i = 0; i < gachaSeq.Count; i++) {
        ParseInt(gachaSeq[i].ToString(), ref gParams.gachaRewardSequence[i]);
      }
    }
    System.Collections.ArrayList gachaChances = TweaksManager.GetGameConfigurationArray("gachaDefaultChances");
    if(gachaChances != null) {
      gParams.gachaDefaultChances = new float[gachaChances.Count];
      for(int i = 0; i < gachaChances.Count; i++) {
        ParseFloat(gachaChances[i].ToString(), ref gParams.gachaDefaultChances[i]);
      }
    }

    ParseFloat(TweaksManager.GetGameConfigurationValue("inGameRewardNitro"), ref gParams.inGameRewards.nitro);
    ParseFloat(TweaksManager.GetGameConfigurationValue("inGameRewardNitroChainMult"), ref gParams.inGameRewards.nitroChainMult);
    ParseFloat(TweaksManager.GetGameConfigurationValue("inGameRewardOvertake"), ref gParams.inGameRewards.overtake);
    ParseFloat(TweaksManager.GetGameConfigurationValue("inGameRewardDrift"), ref gParams.inGameRewards.drift);

    ParseInt(TweaksManager.GetGameConfigurationValue("numBossesToUnlockDailyRaces"), ref gParams.numBossesToUnlockDailyRaces);
    ParseInt(TweaksManager.GetGameConfigurationValue("numBossesToUnlockMultiplayer"), ref gParams.numBossesToUnlockMultiplayer);

    // Enforces lower bounds after parsing. For example, a remote value of 1 becomes 2 for daily
    // races and 3 for multiplayer.
    gParams.numBossesToUnlockDailyRaces = Mathf.Max(2, gParams.numBossesToUnlockDailyRaces);
    gParams.numBossesToUnlockMultiplayer = Mathf.Max(3, gParams.numBossesToUnlockMultiplayer);

    ParseBool(TweaksManager.GetGameConfigurationValue("useNewMatchMakingMode"), ref gParams.useNewMatchMakingMode);

    DataStore.Save<GameParams>(gParams, DataStore.persistentDataPath + "/gameParams.json");
  }

  /// <summary>
  /// Starts the fade-in and registers a handler for when the fade finishes. A save still in the
  /// tutorial's Start state gets a fixed race setup and loads the tutorial track; any other save
  /// goes to the main menu.
  /// </summary>
  private void Finish(){
    finishing = true;
    miniLoadingPopUp.Dismiss(() => {

    });
    fader.Fade(Fader.FadeType.FadeIn, 1);
    fader.onFadeFinish += (Fader.FadeType fType)=>{
      if(Blackboard.Instance.saveGame.tutorialInfo.mainTutorialState == SaveGame.TutorialInfo.MaintutorialState.Start){
        Blackboard.Instance.raceConfig.circuitIdx = 4;
        Blackboard.Instance.raceConfig.nLaps = 8;
        Blackboard.Instance.raceConfig.nCars = 1;
        Blackboard.Instance.raceConfig.gameMode = Blackboard.GameMode.Championship;
        Blackboard.Instance.raceConfig.careerSettings.ignoreCareerSettings = false;

        SceneLoader.LoadScene("track_F1_03", false, null);
      }
      else {
        SceneLoader.LoadScene("main_menu", false, null);
      }
    };
  }

  /// <summary>
  /// Uses the invariant culture, so "1.5" parses the same way on every device locale. On failure it
  /// logs the input, leaves `_f` unchanged and returns false.
  /// </summary>
  private bool ParseFloat(string _str, ref float _f) {
    float f;
    if(float.TryParse(_str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) {
      _f = f;
      return true;
    }
    Debug.LogError("ERROR Value float received is " + _str);
    return false;
  }

  /// <summary>
  /// Uses the default culture rules of int.TryParse. A null or invalid string logs an error and
  /// leaves `_i` unchanged.
  /// </summary>
  private bool ParseInt(string _str, ref int _i) {
    int i;
    if(int.TryParse(_str, out i)) {
      _i = i;
      return true;
    }
    Debug.LogError("ERROR Value INT received is " + _str);
    return false;
  }

  private bool ParseBool(string _str, ref bool _b) {
    bool b;
    if(bool.TryParse(_str, out b)) {
      _b = b;
      return true;
    }
    Debug.LogError("ERROR Value bool received is " + _str);
    return false;
  }
}
