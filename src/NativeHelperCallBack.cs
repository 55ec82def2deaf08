/*
 * Handles two callbacks from the native side. A video-close notice runs whichever action a panel
 * last stored in onCloseAction. A login code is sent with the current UID to login/to, and on
 * success the stored UID is replaced with the one the server returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BestHTTP;
using SimpleJSON;

public class NativeHelperCallBack:Singleton<NativeHelperCallBack>, IosCallBack
{
    /// <summary>
    /// Holds one action at a time; each assignment replaces the previous one, so only the most
    /// recently started video flow is notified.
    /// </summary>
    public Action onCloseAction;

    public void onVideoCloseCallBack(string data)
    {
        // data must contain at least one comma, otherwise arr[1] throws before onCloseAction can
        // run.
        string[] arr = data.Split(',');
        string id = arr[0];
        string isfinish = arr[1];

        if (onCloseAction != null)
            onCloseAction();
    }
    public void onWxCode(string code)
    {
        var dict = new Dictionary<string, string>();
        dict.Add("code", code);
        dict.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Get, "login/to", dict, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                JSONNode n = JSON.Parse(responseText);
                int uid = n["data"]["uid"];
                Singleton<ApplicationData>.Instance.UID = uid.ToString();
                MonoSingleton<DialogPanel>.Instance.showDialog("登陆成功！");
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);

    }

   
}
