/*
 * Runs HTTP requests as coroutines on one persistent MonoBehaviour and passes each reply's text,
 * or null on error, to a callback. Instance returns the cached component, else one found in the
 * scene, else a new one on a GameObject named HttpHelper. Awake keeps the object across scene
 * loads. MakeRequest starts PostRequest, which posts the fields as a form or sends a plain request
 * when there are none.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

public class IvyHttpHelper : MonoBehaviour{
    
    public static IvyHttpHelper Instance{
        get{
            return _Instance??(_Instance = FindObjectOfType<IvyHttpHelper>()??new GameObject("HttpHelper").AddComponent<IvyHttpHelper>());
        }
    }
    
    private static IvyHttpHelper _Instance;
    
    void Awake() {
        // A component that is already the instance keeps that role; a later one is not made the
        // instance but still survives scene loads.
        if(_Instance==null)
            _Instance=this;
        DontDestroyOnLoad(this.gameObject);
    }
    
    public void MakeRequest(string url, System.Action<string> callback, Dictionary<string,string> param){
        try{
            // The catch covers only starting the coroutine; failures during the request reach the
            // callback as null.
            StartCoroutine(PostRequest(url, param, callback));
        }catch(Exception ex){
            LogManager.LogError(ex.StackTrace);
        }
    }

    IEnumerator PostRequest(string url, Dictionary<string,string> post, System.Action<string> callback){

        WWWForm form = null;
        // With no fields the form stays null, and the constructor without a form sends a GET.
        if(post!=null&&post.Count>0){
            form = new WWWForm();
            foreach (KeyValuePair<string, string> postArg in post){
                form.AddField(postArg.Key, postArg.Value);
            }
        }

        LogManager.LogInfo("PostRequest, url: "+ url + (form==null?string.Empty:(", WWWForm: "+Encoding.Default.GetString(form.data)+", form length: "+form.data.Length)));
        
        WWW www=null;
        if(form==null)
            www=new WWW(url);
        else
            www= new WWW(url, form);
        
        yield return www; 
        
        // Any error gives the callback null, so callers must treat null as failure.
        if(callback!=null){
            if (string.IsNullOrEmpty(www.error)){
                callback(www.text);
            }else {
                callback(null);
            }
        }
    }
    
    IEnumerator GetRequest(string url, Dictionary<string,string> get, System.Action<string> callback)
    {
        // Keys and values are appended as they are, so {a:1,b:2} gives url?a=1&b=2 once the last &
        // is removed.
        System.Text.StringBuilder parameters = new System.Text.StringBuilder(url);
        if(get!=null&&get.Count>0){
            parameters.Append("?");
            foreach (KeyValuePair<string, string> data in get){
                parameters.Append(data.Key).Append('=').Append(data.Value).Append('&');
            }
            parameters.Remove(parameters.Length - 1, 1);
        }

        WWW www = new WWW(parameters.ToString());
        yield return www;
        if(callback!=null){
            if (string.IsNullOrEmpty(www.error)){
                callback(www.text);
            }else {
                callback(null);
            }
        }
    }
}
