/*
 * Fetches images by URL into a flat on-device cache and hands them to callers as textures.
 * downloadImage names each cached file by the MD5 hex of its URL, then either downloads it with
 * DownloadImage or reads the cached copy through LoadLocalImage. loadLocalImage reads any existing
 * file by path. Both paths run as coroutines on the object that Instance creates, and both answer
 * through one callback that takes a path and a texture, where the texture is null on any failure.
 * Only Instance switches defImgPath to the cache directory, so go through it before the other
 * calls.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AsyncImageDownload : MonoBehaviour
{
    private const string IMG_SD_PATH = "/storage/emulated/0/.android/.imgcache/.img/";
    private Image myImage;

    private static AsyncImageDownload _instance;

    public static AsyncImageDownload Instance
    {
        get
        {
            // The first access creates a GameObject that survives scene loads, points defImgPath
            // at the cache directory and creates that directory. A component added any other way
            // leaves defImgPath at "/".
            if (_instance == null)
            {
                GameObject obj = new GameObject("AsyncImageDownload");
                DontDestroyOnLoad(obj);
                _instance = obj.AddComponent<AsyncImageDownload>();
                defImgPath = IMG_SD_PATH;

                // 用于存储U3D的下载图片文件
                if (!Directory.Exists(defImgPath))
                {
                    Directory.CreateDirectory(defImgPath);
                }
            }
            return _instance;
        }
    }

    /// <summary>
    /// Every cache file path is this prefix with the hash name appended and no separator, so the
    /// value must end in a slash.
    /// </summary>
    private static string defImgPath = "/";

    void Awake()
    {
        // This component needs no per-frame callbacks, and disabling it does not stop its
        // coroutines.
        this.enabled = false;
    }

    /// <summary>
    /// 通过URL下载图片到本地(包括了缓存机制,同名直接加载,不会重复下载)
    /// </summary>
    /// <param name="url">图片下载URL</param>
    /// <param name="completeEvent">加载后的回调，带图片在本地的位置，和Texture贴图</param>
    /// <param name="width">目标假图片宽</param>
    /// <param name="height">目标假图片高</param>
    public void downloadImage(string url, Action<string, Texture> completeEvent, int width = 128, int height = 128)
    {
        // An empty URL is answered at once, with an empty path and no texture, and no coroutine is
        // started.
        if (string.IsNullOrEmpty(url))
        {
            if (completeEvent != null)
            {
                completeEvent(string.Empty, null);
            }
            return;
        }

        // 计算出的MD5为文件保存的名字，直接检查本地缓存里面有没有
        string saveImgName = calculateMD5Hash(url);
        if (!System.IO.File.Exists(defImgPath + saveImgName))
        {
            LogManager.LogInfo("DownloadImage");
            StartCoroutine(DownloadImage(url, saveImgName, completeEvent, width, height));
        }
        else
        {
            LogManager.LogInfo("LoadLocalImage");
            // Passing a null filePath makes LoadLocalImage fall back to defImgPath and join it
            // with the hash name.
            StartCoroutine(LoadLocalImage(null, saveImgName, completeEvent, width, height));
        }
    }
    public void loadLocalImage(string filePath, Action<string, Texture> completeEvent, int width = 128, int height = 128)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            if (completeEvent != null)
            {
                completeEvent(filePath, null);
            }
            return;
        }
        // The path is used exactly as given, not hashed. A missing file gets the callback
        // synchronously with a null texture.
        if (System.IO.File.Exists(filePath))
        {
            LogManager.LogInfo("loadLocalImage");
            StartCoroutine(LoadLocalImage(filePath, null, completeEvent, width, height));
        }
        else
        {
            if (completeEvent != null)
            {
                completeEvent(filePath, null);
            }
        }
    }
    public bool imageDownloaded(string url)
    {
        string saveImgName = calculateMD5Hash(url);
        // Checks only that the hashed cache file exists, not that it holds a readable image.
        return (System.IO.File.Exists(defImgPath + saveImgName));
    }

    /// <summary>
    /// 下载图片
    /// </summary>
    /// <param name="url">图片的URL</param>
    /// <param name="saveName">保存为图片的名字</param>
    /// <param name="completeEvent">加载后的回调，带图片缓存后的地址，和Texture贴图</param>
    IEnumerator DownloadImage(string url, string saveName, Action<string, Texture> completeEvent, int width = 128, int height = 128)
    {
        // Runs only on a cache miss. The file name is already the URL hash, so the same URL always
        // lands on the same path.
        LogManager.LogInfo("downloading new image, SaveName: " + saveName + ", SavePath: " + defImgPath + ", url: " + url);
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // A body of 100 bytes or less counts as a failure. Nothing is written and the texture
            // is null, so the next request downloads again.
            if (www.bytes != null && www.bytes.Length > 100)
            {
                // LoadImage resizes the texture to the decoded image, so width and height only set
                // the initial size.
                Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                var pngData = www.bytes;
                // The raw bytes are written before decoding and the LoadImage result is not
                // checked. Any body over 100 bytes is therefore cached and served from disk on
                // later requests.
                System.IO.File.WriteAllBytes(defImgPath + saveName, pngData);
                texture.LoadImage(pngData);
                if (completeEvent != null)
                {
                    completeEvent(defImgPath + saveName, texture);
                }
            }
            else
            {
                if (completeEvent != null)
                {
                    completeEvent(defImgPath + saveName, null);
                }
            }
        }
        else
        {
            if (completeEvent != null)
            {
                completeEvent(defImgPath + saveName, null);
                LogManager.LogError("DownloadImage error, url: " + url + ", saveName: " + saveName + ", www.error: " + www.error);
            }
        }
    }

    IEnumerator LoadLocalImage(string filePath, string saveName, Action<string, Texture> completeEvent, int width = 128, int height = 128)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            filePath = defImgPath;
        }
        if (saveName == null)
        {
            saveName = string.Empty;
        }
        filePath = ("file:///" + filePath + saveName);
        WWW www = new WWW(filePath);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            // The same 100-byte minimum as downloads applies, so a short cached file yields a null
            // texture.
            if (www.bytes != null && www.bytes.Length > 100)
            {
                Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                texture.LoadImage(www.bytes);
                if (completeEvent != null)
                {
                    completeEvent(filePath, texture);
                }
            }
            else
            {
                if (completeEvent != null)
                {
                    completeEvent(filePath, null);
                }
            }
        }
        else
        {
            if (completeEvent != null)
            {
                completeEvent(filePath, null);
                LogManager.LogInfo("LoadLocalImage error, filePath: " + filePath + ", saveName: " + saveName + ", www.error: " + www.error);
            }
        }
    }

    IEnumerator GetImage()
    {
        string url = "http://www.site.example/images/logo.gif";
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Texture2D tex = www.texture;
            myImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
        }
    }

    /// <summary>
    /// MD5计算(用作文件名字)
    /// </summary>
    public static string calculateMD5Hash(string input)
    {
        StringBuilder value = new StringBuilder();
        try
        {
            // 创建一个MD5计算类
            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.Default depends on the platform, so a URL with non-ASCII characters can
            // hash to different names on different platforms.
            byte[] bytes = Encoding.Default.GetBytes(input);
            bytes = md5.ComputeHash(bytes);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each of the 16 digest bytes becomes two uppercase hex digits, giving a
                // 32-character name.
                value.Append(bytes[i].ToString("X2"));
            }
        }
        catch (Exception e)
        {
            LogManager.LogInfo("calculateMD5Hash error: " + e.StackTrace);
        }
        // If an exception was thrown, whatever had been appended so far is returned.
        return value.ToString();
    }
}
