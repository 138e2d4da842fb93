/*
 * Posts leaderboard, name, registration and server-time requests to paths under one configured
 * base URL. GetUrl picks the path for a RequestCommand and GetUrlDic builds that command's form
 * fields, and both are passed to IvyHttpHelper. Each public request logs the reply and passes it,
 * or null on failure, to the listener. GetUid supplies the player id, creating and storing one on
 * first use. RequestLeaderBoardsData rewrites the ranking reply so its first row belongs to the
 * current player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class IvyCloudNew {
    public static IvyCloudNew Instance = new IvyCloudNew();
    string LeaderBoardUrl=string.Empty;
    /// <summary>
    /// Builds the form for cmd and ignores arguments the command does not use. GetServerTime gets
    /// an empty dictionary, which makes IvyHttpHelper send a plain GET. Name commands send the id
    /// under uuid and the others under uid. Numbers become text by concatenation, for example
    /// endIdx 20 becomes "20".
    /// </summary>
    Dictionary<string, string> GetUrlDic(RequestCommand cmd, string info="", string rankTag="", int score=0, int startIdx=0, int endIdx=20){
        Dictionary<string,string> dic=new Dictionary<string, string>();
        switch (cmd) {
        case RequestCommand.GetServerTime:
            break;
        case RequestCommand.GetUserName:
            dic["uuid"]=GetUid();
            dic["appid"]=GetAppid();
            break;
        case RequestCommand.PullList:
            dic["uid"]=GetUid();
            dic["appid"]=GetAppid();
            dic["tag"]=rankTag;
            dic["start"]=startIdx+string.Empty;
            dic["end"]=endIdx+string.Empty;
            break;
        case RequestCommand.PushScore:
            dic["uid"]=GetUid();
            dic["appid"]=GetAppid();
            dic["tag"]=rankTag;
            dic["score"]=score+string.Empty;
            // info is sent for PushScore and Register only when non-empty, while UpdateUserName
            // always sends nick.
            if(!string.IsNullOrEmpty(info))
                dic["info"]=info;
            break;
        case RequestCommand.Register:
            dic["uid"]=GetUid();
            dic["appid"]=GetAppid();
            if(!string.IsNullOrEmpty(info))
                dic["info"]=info;
            break;
        case RequestCommand.UpdateUserName:
            dic["uuid"]=GetUid();
            dic["appid"]=GetAppid();
            dic["nick"]=info;
            break;
        default:
            break;
        }

        return dic;
    }
    
    enum RequestCommand {
        Register=0,
        PushScore=1,
        PullList=2,
        GetUserName=3,
        GetServerTime=4,
        UpdateUserName=5
    }

    /// <summary>
    /// Appends the command's path to the configured base URL, for example base plus /index/commit
    /// for PushScore; an unlisted command gets the bare base URL.
    /// </summary>
    string GetUrl(RequestCommand cmd){
        string url=LeaderBoardUrl;
        url = RiseSdk.Instance.GetConfig((int)LibConfigID.IvyBaseUrl);
        switch (cmd) {
        case RequestCommand.GetServerTime:
            url+="/index/gettime";break;
        case RequestCommand.GetUserName:
            url+="/index/getname";break;
        case RequestCommand.PullList:
            url+="/index/mobile_sv";break;
        case RequestCommand.PushScore:
            url+="/index/commit";break;
        case RequestCommand.Register:
            url+="/index/commit_info";break;
        case RequestCommand.UpdateUserName:
            url+="/index/upname";break;
        default:
            break;
        }
        return url;
    }

    public void RequestServerSecTime(System.Action<string> listener){
        IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.GetServerTime),delegate(string data) {
            LogManager.LogInfo("RequestSecTime: " + data);
            if(listener!=null)
                listener(data);
        },GetUrlDic(RequestCommand.GetServerTime));
    }

    public void RequestCloudName(System.Action<string> listener){
        IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.GetUserName),delegate(string data) {
            LogManager.LogInfo("RequestCloudName: " + data);
            if(listener!=null)
                listener(data);

        },GetUrlDic(RequestCommand.GetUserName));
    }
    
    public void RequestLeaderBoardsData(string rankTag, int startIdx, int endIdx, System.Action<string> listener){
        IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.PullList),delegate(string data) {
            // Only a non-empty reply with no status text is treated as a ranking list; anything
            // else, including null on failure, is passed on unchanged.
            if(!string.IsNullOrEmpty(data)&&data.IndexOf("status")<0){
                List<JSONObject> jsonObjArr=new JSONObject(data, -2, false, false).list;
                if(jsonObjArr==null||jsonObjArr.Count<1)
                    jsonObjArr=new List<JSONObject>();
                
                JSONObject firstRow=jsonObjArr.Count>0?jsonObjArr[0]:null;
                // When the list is empty, or its first row has a u field that differs from this
                // player's uid, a row for this player is put in front. That row has u set to the
                // uid, r and s set to -1, and i holding a nick JSON string. A first row with no u
                // field is kept.
                if(firstRow==null||(firstRow.HasField("u")&&!firstRow["u"].str.Equals(GetUid()))){
                    string json="{\"r\":-1,\"u\":\""+GetUid()+"\",\"i\":\"{\\\"nick\\\":\\\""+LocalDB.getDriverName().Replace("\\","\\\\u005c").Replace("\"","\\\\u0022")+"\\\"}\",\"s\":-1}";
                    firstRow=new JSONObject(json, -2, false, false);
                    jsonObjArr.Insert(0,firstRow);
                    // Serialized back so the listener receives the modified list as text.
                    data=new JSONObject(jsonObjArr.ToArray()).ToString();
                }
            }

            LogManager.LogInfo("RequestLeaderBoardsData: " + data);
            if(listener!=null)
                listener(data);
        },GetUrlDic(RequestCommand.PullList,string.Empty,rankTag,0,startIdx,endIdx));
    }

    public void SubmitScore(string rankTag, int score, string infoJsonStr, System.Action<string> listener){
        IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.PushScore),delegate(string data) {
            LogManager.LogInfo("SubmitScore: " + data);
            if(listener!=null)
                listener(data);
        },GetUrlDic(RequestCommand.PushScore,infoJsonStr,rankTag,score));
    }

    public void SubmitName(string name, System.Action<string> listener){
        IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.UpdateUserName),delegate(string data) {
            LogManager.LogInfo("SubmitName: " + data);
            if(listener!=null)
                listener(data);
        },GetUrlDic(RequestCommand.UpdateUserName,name));
    }
    
    public void RegisterUser(string name,System.Action<string> listener){
        string info="{\"nick\":\""+name.Replace("\\","\\u005c").Replace("\"","\\u0022")+"\"}";
        IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.Register),delegate(string data) {
            LogManager.LogInfo("RegisterUser: " + data);
            if(listener!=null)
                listener(data);
        },GetUrlDic(RequestCommand.Register,info));
    }

    public void UpdateUserInfo(string infoStr,System.Action<string> listener){
        // Sends infoStr unchanged to the Register path only when it contains the text nick;
        // otherwise no request is made and the listener gets null at once.
        if(!string.IsNullOrEmpty(infoStr)&&infoStr.IndexOf("nick")>=0){
            IvyHttpHelper.Instance.MakeRequest(GetUrl(RequestCommand.Register),delegate(string data) {
                LogManager.LogInfo("UpdateUserInfo: " + data);
                if(listener!=null)
                    listener(data);
            },GetUrlDic(RequestCommand.Register,infoStr));
        }else if(listener!=null){
            listener(null);
        }
    }

    /// <summary>
    /// Returns the stored cloud uid. When it equals "demo.user" or is empty, the device identifier
    /// is used instead. Failing that, the milliseconds since the Unix epoch, as converted by
    /// ToLocalTime, plus a random 1 to 998 are used. That value is a double, so its text may
    /// contain a fraction. The result is stored so later calls reuse it.
    /// </summary>
    public string GetUid() {
        string uid = LocalDB.cloudUid;
        if (uid.Equals("demo.user") || string.IsNullOrEmpty(uid)) {
            uid = SystemInfo.deviceUniqueIdentifier;
            if(string.IsNullOrEmpty(uid)){
                uid = ((System.DateTime.Now - System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1))).TotalSeconds * 1000 +  UnityEngine.Random.Range(1, 999)).ToString();
            }
            LocalDB.updateCloudUid(uid);
        }
        return uid;
    }

    string GetAppid(){
        // The app id sent with requests is the configured package name.
        return RiseSdk.Instance.GetConfig((int)LibConfigID.PackageName);
    }

    #region Crap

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
    /// Same behaviour as the IP lookup in IvyCloud: the listener runs from finally on success and
    /// is never called on a request error.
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
            }catch(System.Exception ex) {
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
    #endregion

}
