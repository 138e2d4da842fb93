/*
 * Shows a loading screen that lives across scene changes while a level loads asynchronously, then
 * either starts a race or returns to the garage. The static LoadGameLevel and LoadGarageLevel
 * entry points clear objects, set gotoGame, reset the screen through init and start CoLoadLevel.
 * FixedUpdate polls the stored AsyncOperation, and once it passes 0.99 it runs completion a single
 * time. In race mode that plays a sound, updates the panel text and schedules an automatic OnTap,
 * which starts racing. In garage mode it runs the stored callback and hides the screen. The static
 * instance and gotoGame are shared by all of these, and gotoGame must be set before init runs
 * because init branches on it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

// Loading界面
public class UILoading : MonoBehaviour
{
    public Transform normalPanel;
    public Transform eventPanel;
    public Text tipsTxt;
    public GameObject loadOkTip;
    public GameObject loadCircleTip;
    public AudioClip loadCompleteClip;

    public Text levelTxt;
    public Text sceneTxt;
    public Transform[] playerList;

    public Transform[] eventPlayerList;

    /// <summary>
    /// The one live loader; both static loaders log an error and return without loading when it is
    /// null.
    /// </summary>
    static UILoading instance = null;

    /// <summary>
    /// Makes sure completion runs once per load; init clears it, along with loadingOperation and
    /// taped.
    /// </summary>
    bool loadingComplete = false;
    AsyncOperation loadingOperation;

    /// <summary>
    /// Set only by LoadGarageLevel; FixedUpdate invokes it once on garage completion.
    /// </summary>
    System.Action completeAction;

    void Awake()
    {
        // If an earlier loader exists, its object is destroyed so the newest one becomes the
        // instance; DontDestroyOnLoad keeps this object alive through the scene it loads.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Lets OnTap start the race only once per load, whether the tap comes from the user or from
    /// the automatic 0.5 second tap.
    /// </summary>
    bool taped = false;

    /// <summary>
    /// Chooses between race completion (true) and garage completion (false); LoadGameLevel sets it
    /// to true and LoadGarageLevel to false.
    /// </summary>
    static bool gotoGame = true;


    void FixedUpdate()
    {
        // loadingOperation stays null until CoLoadLevel runs, which in event mode is 2 seconds
        // after the screen appears, so nothing completes before that.
        if (loadingOperation != null && loadingOperation.progress > 0.99f && !loadingComplete)
        {
            loadingComplete = true;

            // 加载完成
            // 5秒后尝试优化内存:) 不到点击“开始”之前,通常有机会做点内存优化,以避免游戏途中动态分配内存造成卡顿
            DelayInvoke.delayDo(() =>
                {
                    XGlobal.gc();
                }, 5f);
            if (gotoGame)
            {
                // The completion sound is attached to the race camera and destroyed once the
                // clip's length has elapsed.
                AudioSource sound = AudioPlayer.Instance.createSoundSource(XCarCamera.instance.transform,10f, 1.0f, loadCompleteClip, false, true);
                DelayInvoke.delayDo(() => { if (sound != null) { Destroy(sound.gameObject); } }, loadCompleteClip.length);

                if (XGlobal.eventRacing)
                {
                    eventLoadComplete();
                }
                else
                {
                    normalLoadComplete();
                }

                // 等0.5秒自动Tap一次
                DelayInvoke.delayDo(() =>
                {
                    if (!taped)
                    {
                        OnTap(true);
                    }
                }, 0.5f);
            }
            else
            {
                // The callback is cleared after one call so a later load does not run it again.
                if (completeAction != null) { completeAction(); completeAction = null; }
                gameObject.SetActive(false);
            }
        }
    }

    public void OnTap(bool go)
    {
        // Acts only for a real tap request, once per load, after loading completes, and not when
        // the loaded level is "Garage".
        if (go && !taped && loadingComplete && Application.loadedLevelName != "Garage")
        {
            taped = true;
            // Finds the RaceScene in the newly loaded level and starts the race; the loading
            // screen hides one second later.
            RaceScene scene = FindObjectOfType<RaceScene>();
            scene.StartRacing();
            DelayInvoke.delayDo(() =>
            {
                gameObject.SetActive(false);
            }, 1.0f);

            // 切换场景时自动调整画面分辨率
            if (LocalDB.isHighQuality())
            {
                // High quality renders at 90% of the stored screen size with MSAA off, for example
                // 1920x1080 becomes 1728x972; otherwise it uses 50% (960x540) with 4x MSAA.
                Screen.SetResolution((int)(XGlobal.screenW * 0.9f), (int)(XGlobal.screenH * 0.9f), true);
                QualitySettings.antiAliasing = 0;
            }
            else
            {
                Screen.SetResolution((int)(XGlobal.screenW * 0.5f), (int)(XGlobal.screenH * 0.5f), true);
                QualitySettings.antiAliasing = 4;
            }
            Application.targetFrameRate = 30;
            // During the race the bottom banner is shown unless the player owns ad removal, in
            // which case it is closed.
            if (LocalDB.hasFreeAd)
            {
                RiseSdk.Instance.CloseBanner();
            }
            else
            {
                RiseSdk.Instance.ShowBanner(DisplayAdPosition.DISPLAY_AD_POSITION_BOTTOM);
            }
        }
    }

    /// <summary>
    /// 加载比赛场景
    /// </summary>
    /// <param name="levelName"></param>
    public static void LoadGameLevel(string levelName)
    {
        if (instance == null) { LogManager.LogError("UILoading is not init"); return; }

        // Clear memory
        ObjectManager.Instance.clearAll();


        // Event races use the matching panel and normal races use the standard panel.
        instance.normalPanel.gameObject.SetActive(!XGlobal.eventRacing);
        instance.eventPanel.gameObject.SetActive(XGlobal.eventRacing);

        // Must come before init, because init reads gotoGame to decide which rows to fill.
        gotoGame = true;
        instance.init();
        instance.gameObject.SetActive(true);

        if (XGlobal.eventRacing)
        {
            // In event mode the load starts 2 seconds later, which leaves time for the random 0.2
            // to 2.1 second racer reveals scheduled by eventRandomLoadOk.
            DelayInvoke.delayDo(() =>
            {
                instance.StartCoroutine(instance.CoLoadLevel(levelName));
            }, 2f);
        }
        else
        {
            instance.StartCoroutine(instance.CoLoadLevel(levelName));
        }
    }

    /// <summary>
    /// 加载车库场景
    /// </summary>
    /// <param name="levelName"></param>
    public static void LoadGarageLevel(string levelName,System.Action action = null)
    {
        if (instance == null) { LogManager.LogError("UILoading is not init"); return; }

        // Clear memory
        ObjectManager.Instance.clearAll();

        // Garage loads always use the normal panel; init hides its title and player rows.
        instance.normalPanel.gameObject.SetActive(true);
        instance.eventPanel.gameObject.SetActive(false);

        gotoGame = false;
        // Stored for FixedUpdate, which calls it when the garage scene finishes loading.
        instance.completeAction = action;
        instance.init();
        instance.gameObject.SetActive(true);
        instance.StartCoroutine(instance.CoLoadLevel(levelName));
    }

    // 异步加载场景
    IEnumerator CoLoadLevel(string levelName)
    {
        // Stored so FixedUpdate can poll its progress; the coroutine only waits on it.
        loadingOperation = Application.LoadLevelAsync(levelName);
        yield return loadingOperation;
    }

    /// <summary>
    /// Resets per-load state, closes the banner, shows the spinner and a random tip, then fills
    /// racer rows for a race or hides the title and players for a garage load.
    /// </summary>
    void init()
    {
        RiseSdk.Instance.CloseBanner();
        loadingComplete = false;
        loadingOperation = null;
        taped = false;

        tipsTxt.gameObject.SetActive(true);
        loadOkTip.SetActive(false);
        loadCircleTip.SetActive(true);

        tipsTxt.text = "Tips: " + XGlobal.instance.generateTips();

        if (gotoGame)
        {
            if (XGlobal.eventRacing)
            {
                // event mode
                initEventState();
                // Schedules the delayed reveal of each opponent right after the rows are put in
                // their waiting state.
                eventRandomLoadOk();
            }
            else // normal mode
            {
                initNormalState();
            }
        }
        else
        {
            transform.Find("Loading/Title").gameObject.SetActive(false);
            transform.Find("Loading/Player").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills playerList from the current match's racer configs by index and hides rows past the
    /// racer count. The row at index len shows the player's own car as "You". For example, with 4
    /// rows and 3 racers, rows 0 to 2 are opponents and row 3 is the player.
    /// </summary>
    void initNormalState()
    {
        XGameConfigs.Racer[] racerCfgs = XGlobal.instance.curCfgMatch.racers;
        levelTxt.text = XGameConfigs.instance.matchLevels[XGlobal.curBigLv].name;
        transform.Find("Loading/Title").gameObject.SetActive(true);
        transform.Find("Loading/Player").gameObject.SetActive(true);

        sceneTxt.text = XGlobal.instance.curCfgMatch.newShowSceneName;

        XGameConfigs.Racer racer = null;
        int len = racerCfgs.Length;
        Transform playerIns = null;
        for (int i = playerList.Length - 1; i >= 0; i--)
        {
            playerIns = playerList[i];
            if (i < len)
            {
                racer = racerCfgs[i];
                playerIns.gameObject.SetActive(true);
                playerIns.Find("Car").GetComponent<Text>().text = XGlobal.instance.getCarNameByIdx(racer.carIndex);

                // The generated name is written back into the racer config, not just into the
                // label.
                racer.name = XGlobal.instance.generateRacerName();
                playerIns.Find("Name").GetComponent<Text>().text = racer.name;
            }
            else
            {
                playerIns.gameObject.SetActive(false);
            }
        }

        // The player's row appears only when a spare row exists after the opponents.
        if (playerList.Length > len)
        {
            playerIns = playerList[len];
            playerIns.gameObject.SetActive(true);
            playerIns.Find("Car").GetComponent<Text>().text = XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx);
            playerIns.Find("Name").GetComponent<Text>().text = "You";
        }

        // Records the current big and sub level as the last played ones.
        LocalDB.updateLastPlaySubLv(XGlobal.curBigLv, XGlobal.curSubLv);
        LocalDB.updateLastPlayBigLv(XGlobal.curBigLv);
    }

    /// <summary>
    /// Same row layout as initNormalState, but opponent rows start hidden behind "waiting" icons,
    /// while the player's row at index len is ready at once with the player's own country icon.
    /// </summary>
    void initEventState()
    {
        eventPanel.Find("Text").GetComponent<Text>().text = "MATCHING...";
        Transform playerIns = null;
        int len = XGlobal.eventsMatchList[XGlobal.curEventIdx].racers.Length;
        for (int i = eventPlayerList.Length - 1; i >= 0; i--)
        {
            playerIns = eventPlayerList[i];
            if (i < len)
            {
                playerIns.gameObject.SetActive(true);
                playerIns.Find("Car").gameObject.SetActive(false);
                playerIns.Find("Name").gameObject.SetActive(false);

                playerIns.Find("TextWaiting").gameObject.SetActive(true);
                playerIns.Find("IconWaiting").gameObject.SetActive(true);
                playerIns.Find("TextReady").gameObject.SetActive(false);
                playerIns.Find("IconReady").gameObject.SetActive(false);

                // Opponents show the global country sprite until eventRandomLoadOk replaces it.
                playerIns.Find("IconCountry").GetComponent<Image>().sprite = XGlobal.instance.globalCountry;
            }
            else
            {
                playerIns.gameObject.SetActive(false);
            }
        }

        if (eventPlayerList.Length > len)
        {
            playerIns = eventPlayerList[len];
            playerIns.gameObject.SetActive(true);
            playerIns.Find("Car").GetComponent<Text>().text = XGlobal.instance.getCarNameByIdx(LocalDB.curCarIdx);
            playerIns.Find("Name").GetComponent<Text>().text = "You";

            playerIns.Find("TextWaiting").gameObject.SetActive(false);
            playerIns.Find("IconWaiting").gameObject.SetActive(false);
            playerIns.Find("TextReady").gameObject.SetActive(true);
            playerIns.Find("IconReady").gameObject.SetActive(true);

            playerIns.Find("IconCountry").GetComponent<Image>().sprite = XGlobal.instance.getCountryIconSprite(LocalDB.countryCode);
        }
    }

    void normalLoadComplete() { loadCircleTip.SetActive(false); }

    /// <summary>
    /// Reveals each opponent row after its own random delay of 0.2 to 2.1 seconds. racerInfo and
    /// racer are declared inside the loop, so each delayed lambda captures its own row and config.
    /// </summary>
    void eventRandomLoadOk()
    {
        XGameConfigs.Racer[] racerCfgs = XGlobal.eventsMatchList[XGlobal.curEventIdx].racers;
        int len = racerCfgs.Length;
        for (int i = eventPlayerList.Length - 1; i >= 0; i--)
        {
            Transform racerInfo = eventPlayerList[i];
            if (i < len)
            {
                XGameConfigs.Racer racer = racerCfgs[i];
                DelayInvoke.delayDo(() =>
                {
                    racerInfo.Find("Car").gameObject.SetActive(true);
                    racerInfo.Find("Name").gameObject.SetActive(true);
                    racerInfo.Find("Car").GetComponent<Text>().text = XGlobal.instance.getCarNameByIdx(racer.carIndex);

                    // Integer Random.Range excludes its maximum, so start is 1 to 99998. For
                    // example, start 500 with an offset of 1000 gives a name between Player500 and
                    // Player1499.
                    int start = UnityEngine.Random.Range(1, 99999);
                    racer.name = "Player" + UnityEngine.Random.Range(start, start + UnityEngine.Random.Range(999, 9999999));
                    racerInfo.Find("Name").GetComponent<Text>().text = racer.name;

                    racerInfo.Find("TextWaiting").gameObject.SetActive(false);
                    racerInfo.Find("IconWaiting").gameObject.SetActive(false);
                    racerInfo.Find("TextReady").gameObject.SetActive(true);
                    racerInfo.Find("IconReady").gameObject.SetActive(true);

                    // Each opponent gets a random country sprite from majorCountryImgs.
                    racerInfo.Find("IconCountry").GetComponent<Image>().sprite = XGlobal.instance.majorCountryImgs[UnityEngine.Random.Range(0, XGlobal.instance.majorCountryImgs.Length)];
                }, UnityEngine.Random.Range(0.2f, 2.1f));
            }
        }
    }

    /// <summary>
    /// The panel text changes from "MATCHING..." to "MATCH COMPLETE" once the load finishes.
    /// </summary>
    void eventLoadComplete() { eventPanel.Find("Text").GetComponent<Text>().text = "MATCH COMPLETE"; }
}
