/*
 * Wraps one finished web request and its response text, parsing the JSON body once in the
 * constructor into read-only fields for the error code, message, path and the "Result" object.
 * Callers then use CheckError, which treats a missing or unfinished request, a transport error or
 * an absent "Result" as a network failure, and a positive ErrCode as a server error, optionally
 * showing a popup or toast.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CAWebResult
{
    public readonly WWW www;
    public readonly CANet.REQ request_code;
    public readonly string res;

    public readonly string Path;
    public readonly int ErrCode;
    public readonly string ErrCodeName;
    public readonly string Message;
    public readonly JObject result;

    public CAWebResult(WWW www, CANet.REQ req, string responseString)
    {
        this.www = www;
        this.request_code = req;
        res = responseString;

        JObject jsonResult = null;
        // A null or empty response skips parsing, so ErrCode stays 0 and result stays null, which
        // makes isNetworkError true.
        if (responseString != null && responseString.Length > 0)
        {
            // Any parse or cast failure is swallowed; fields assigned before the failure keep
            // their values and the rest keep their defaults.
            try
            {
                jsonResult = (JObject)JsonConvert.DeserializeObject(responseString);
                Zenbenia.Json.GJSConvert.To(ref ErrCode, jsonResult, "ErrCode", true);
                Zenbenia.Json.GJSConvert.To(ref Message, jsonResult, "Message", true);
                if (!string.IsNullOrEmpty(Message))
                {
                    // Turns the two-character sequence backslash plus n into a real line break, so
                    // the message shows on several lines.
                    Message = Message.Replace("\\n", "\n");
                }
                Zenbenia.Json.GJSConvert.To(ref ErrCodeName, jsonResult, "ErrCodeName", true);
                Zenbenia.Json.GJSConvert.To(ref Path, jsonResult, "Path", true);
                if (Zenbenia.Json.GJSConvert.Has(jsonResult, "Result"))
                    result = (JObject)jsonResult["Result"];
            }
            catch { }
        }
    }

    /// <summary>
    /// 네트워크적인 통신에러였는지 체크해준다.
    /// </summary>
    public bool isNetworkError { get { return www == null || www.isDone == false || !string.IsNullOrEmpty(www.error) || result == null; } }

    /// <summary>
    /// 공통 통신 에러체크(bDisplayAsPopup 이 true 면 팝업으로 표시, false 면 CAToast 로 표시
    /// </summary>
    public bool CheckError() { return CheckError(false, true); }
    /// <summary>
    /// Returns true for either failure kind. When bCheckOnly is true, nothing is displayed, and the
    /// parameterless overload passes true, so it only reports the status.
    /// </summary>
    public bool CheckError(bool bDisplayAsPopup, bool bCheckOnly = false)
    {
        if (isNetworkError)
        {
            if (bCheckOnly == false)
            {
                if (bDisplayAsPopup)
                    CA.UI.PopBasic.Alert(string.Empty, CA.CAText.Get("NETWORK_ERROR"), null, null);
                else
                    CA.UI.CAToast.New(CA.CAText.Get("NETWORK_ERROR"), 240);
            }
            return true;
        }
        else if (ErrCode > 0)
        {
            // A server error with a null Message still returns true but displays nothing.
            if (Message != null && bCheckOnly == false)
            {
                if (bDisplayAsPopup)
                    CA.UI.PopBasic.Alert(string.Empty, Message, null, null);
                else
                    CA.UI.CAToast.New(Message, 240);
            }
            return true;
        }
        return false;
    }
}
