/*
 * Sends leaderboard, name, user-data, notice, code, mail and time requests to one configured base
 * URL. Each request is a form built by GetHeadDictionary and posted through IvyHttpHelper, and the
 * reply text goes to the caller's listener. GetHeadDictionary identifies the player either by a
 * stored uid from GetUid or, for sign-in, by a device identifier. GetUid may itself start a
 * sign-in request whose reply is stored for later calls. The two coroutines at the end are not
 * MonoBehaviour methods, so a MonoBehaviour must start them with StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class IvyCloud
{
    /// <summary>
    /// Shared instance created when the class loads; the request methods are instance methods
    /// reached through it.
    /// </summary>
    public static IvyCloud Instance = new IvyCloud ();
    /// <summary>
    /// Overwritten with the result of RiseSdk.Instance.Me() when GetUid refreshes the facebook uid.
    /// </summary>
    private string UserData = "{\"id\":\"ff\", \"name\":\"TestUser\",\"picture\":\"none\"}";

    /// <summary>
    /// Builds the fields every request carries: version 1, the command under a, the app id, and
    /// then one identity field chosen by the flags. facebook takes priority over signIn and sends
    /// the uid plus sns=1. signIn sends the device identifier under unicode. Otherwise the cloud
    /// uid is sent. Only SignInCloud passes signIn true.
    /// </summary>
    Dictionary<string, string> GetHeadDictionary(string cmd, bool facebook, bool signIn) {
        Dictionary<string, string> 	data = new Dictionary<string, string>();
        data["v"]		= "1";
        data["a"]		= cmd;
        data["appid"]	= RiseSdk.Instance.GetConfig((int)LibConfigID.PackageName);
        if (facebook) {
            data["uid"]	= GetUid(facebook);
            data["sns"] = "1";
        } else if (signIn) {
            string unicode = SystemInfo.deviceUniqueIdentifier;
            if(string.IsNullOrEmpty(unicode))
            {
                // With no device identifier, the generator is seeded with the day of year, so
                // calls on the same day of year give the same number. With exclusive upper bounds,
                // the sum of the two ranges lies between 667 and 1,888,885.
                UnityEngine.Random.seed=DateTime.Now.DayOfYear;
                unicode = (UnityEngine.Random.Range(1, 999999) + UnityEngine.Random.Range(666, 888888)).ToString();
            }
            data["unicode"] = unicode;
        } else {
            data["uid"] = GetUid(facebook);
        }
        return data;
    }
    
    /// <summary>
    /// Builds a uid request with the same fields and the same day-seeded fallback as the signIn
    /// branch of GetHeadDictionary.
    /// </summary>
    Dictionary<string, string> GetUidHeadDictionary() {

        string unicode = SystemInfo.deviceUniqueIdentifier;
        if(string.IsNullOrEmpty(unicode))
        {
            UnityEngine.Random.seed=DateTime.Now.DayOfYear;
            unicode = (UnityEngine.Random.Range(1, 999999) + UnityEngine.Random.Range(666, 888888)).ToString();
        }

        Dictionary<string, string> 	data = new Dictionary<string, string>(){
            {"v", "1"},
            {"a", "uid"},
            {"unicode", unicode},
            {"appid", RiseSdk.Instance.GetConfig((int)LibConfigID.PackageName)}
        };
        return data;
    }

    /// <summary>
    /// Created on first need and then reused; it stores a non-empty sign-in reply as the cloud uid
    /// and ignores null or empty replies.
    /// </summary>
    static System.Action<string> saveCloudUid;
    /// <summary>
    /// Returns the uid read from LocalDB on entry. When that value equals "demo.user" or is empty,
    /// a refresh starts. For facebook, Me() is passed to LocalDB. Otherwise a sign-in request is
    /// posted and its reply is stored when it arrives. The returned value is still the one read on
    /// entry, so only later calls see the refreshed uid.
    /// </summary>
    public string GetUid(bool facebook) {
        string uid = null;
        
        if (facebook) {
            uid = LocalDB.facebookUid;
            if (uid.Equals("demo.user") || string.IsNullOrEmpty(uid)) {
                UserData=RiseSdk.Instance.Me();
                LocalDB.updateFacebookUid(UserData);
            }
        } else {
            uid = LocalDB.cloudUid;
            if (uid.Equals("demo.user") || string.IsNullOrEmpty(uid)) {
                if (saveCloudUid == null) {
                    saveCloudUid = delegate(string data) {
                        if (!string.IsNullOrEmpty(data))
                            LocalDB.updateCloudUid(data);
                    };
                }
                SignInCloud(saveCloudUid);
            }
        }
        return uid;
    }
    
    ///1) Request the Leaderboards ranking data
    ///<param name="rankTag">the tag of the ranking request, usually the event or check point tag</param>
    ///<param name="start">the ranking data starting point</param>
    ///<param name="end">the ranking data ending point</param>
    ///<param name="asc">ascending or descending</param>
    public void RequestLeaderBoardsData(string rankTag, int start, int end, System.Action<string> listener, bool asc, bool facebook, string userdata = null, string uidliststring = null) {
        Dictionary<string, string> data = GetHeadDictionary("rank", facebook, false);
        data.Add("tag", rankTag);
        data.Add("start", start.ToString());
        data.Add("end", end.ToString());
        data.Add("asc", asc?"1":"0");
        if (uidliststring != null) {
            data.Add("friends", uidliststring);
        }
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }
    
    ///2) Submit scores to the server....
    public void SubmitScore(string rankTag, long score, string json, bool facebook, System.Action<string> listener = null) {
        // The score is sent as its decimal text, and json is sent as given under info.
        Dictionary<string, string> data = GetHeadDictionary("submit", facebook, false);
        data.Add("tag", rankTag);
        data.Add("score", score.ToString());
        data.Add("info", json);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    ///3) Submit the user name to the cloud
    public void SubmitName(string name, bool facebook, System.Action<string> listener = null) {
        Dictionary<string, string> data = GetHeadDictionary("name", facebook, false);
        data.Add("name", name);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    ///4) Request the username for cloud
    public void RequestCloudName(bool facebook, System.Action<string> listener = null) {
        // Uses the same name command as SubmitName, differing only in that no name field is sent.
        Dictionary<string, string> data = GetHeadDictionary("name", facebook, false);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    /// <summary>
    /// Shares the userdata command with SetUserData, which adds a data field; here only an optional
    /// friends list is added.
    /// </summary>
    public void GetUserData(System.Action<string> listener, bool facebook, string userdata = null, string uidliststring = null) {
        Dictionary<string, string> data = GetHeadDictionary("userdata", facebook, false);
        if (uidliststring != null) {
            data.Add("friends", uidliststring);
        }
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }
    
    public void SetUserData(string data, bool facebook, System.Action<string> listener) {
        Dictionary<string, string> head = GetHeadDictionary("userdata", facebook, false);
        head.Add("data", data);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, head);
    }

    public void GetNotice(bool facebook, System.Action<string> listener) {
        Dictionary<string, string> data = GetHeadDictionary("notice", facebook, false);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    //The reward function.
    public void VerifyCode(string code, bool facebook, System.Action<string> listener) {
        Dictionary<string, string> data = GetHeadDictionary("verify", facebook, false);
        data.Add("code", code);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    public void RequestMSecTime(bool facebook, System.Action<string> listener) {
        Dictionary<string, string> data = GetHeadDictionary("msectime", facebook, false);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    public void VerifyCloudMail(string mailId, bool facebook, System.Action<string> listener) {
        // Sends the mail id under mid with the mail_get command.
        Dictionary<string, string> data = GetHeadDictionary("mail_get", facebook, false);
        data.Add("mid", mailId);
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), listener, data);
    }

    /// <summary>
    /// Posts the uid command with the device-identifier head, logs the reply and passes it on.
    /// Because IvyHttpHelper reports errors as null, a failed sign-in reaches the listener as null.
    /// </summary>
    public void SignInCloud(System.Action<string> listener)
    {
        IvyHttpHelper.Instance.MakeRequest(RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl), delegate(string data) {
            LogManager.LogInfo("GetUid: " + data);
            if (listener != null)
                listener(data);
        }, GetHeadDictionary("uid", false, true));
    }

    /// <summary>
    /// On a request error this only logs, and the listener is not called.
    /// </summary>
    public IEnumerator RequestCountryCode(string ipStr, System.Action<string> listener) {
        WWW countryReq = new WWW("http://freegeoip.net/json/"+ipStr);
        yield return countryReq;
        if (string.IsNullOrEmpty(countryReq.error)) {
            LogManager.LogInfo("RequestCountryCode success:"+"\n"+countryReq.text);
            if (listener != null)
                listener(countryReq.text);
        } else {
            LogManager.LogInfo("RequestCountryCode error:"+"\n"+countryReq.error);
        }
    }

    /// <summary>
    /// On success the listener is called from finally, so it still runs, with null, if reading the
    /// text throws. On a request error the listener is not called.
    /// </summary>
    public IEnumerator RequestIpAddress(System.Action<string> listener) {
        WWW ipReq = new WWW("http://whatismyip.akamai.com/");
        yield return ipReq;
        if (string.IsNullOrEmpty(ipReq.error)) {
            string ipStr = null;
            try {
                ipStr = ipReq.text;
                if (!string.IsNullOrEmpty(ipStr))
                    LogManager.LogInfo("ipStr: " + ipStr);
            }catch(Exception ex) {
                LogManager.LogInfo("RequestIpAddress error:"+"\n"+ex.StackTrace);
            }finally {
                LogManager.LogInfo("RequestIpAddress success:"+"\n"+ipReq.text);
                if (listener != null)
                    listener(ipStr);
            }
        } else {
            LogManager.LogInfo("RequestIpAddress error:"+"\n"+ipReq.error);
        }
    }
}
