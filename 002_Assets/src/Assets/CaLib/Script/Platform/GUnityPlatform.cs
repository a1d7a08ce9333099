/*
 * Maps Application.platform to a small OS enum once, on the first read of os or an explicit
 * InitClass, and turns local paths into URLs that WWW can open.
 */
using UnityEngine;

/// <summary>
/// 実行中のプラットフォーム
/// </summary>
public static class GUnityPlatform
{
    public enum OS
    {
        none,
        Windows,
        Android,
        IOS,
    }

    private static bool _hasInit = false;
    private static OS _os = OS.none;

    /// <summary>
    /// Application.platform から OS を決める
    /// </summary>
    public static void InitClass()
    {
        _hasInit = true;
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                _os = OS.Android;
                break;
            case RuntimePlatform.IPhonePlayer:
                _os = OS.IOS;
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                _os = OS.Windows;
                break;
            // Any platform not listed, a non-Windows editor for instance, becomes none and
            // therefore is not mobile.
            default:
                _os = OS.none;
                break;
        }
    }

    public static OS os
    {
        get
        {
            // Reading os before InitClass has run triggers it once.
            if (!_hasInit)
            {
                InitClass();
            }
            return _os;
        }
    }

    /// <summary>
    /// タッチ操作の端末か
    /// </summary>
    public static bool isMobile
    {
        get
        {
            return os == OS.Android || os == OS.IOS;
        }
    }

    /// <summary>
    /// WWW で開けるパスにする。ローカルのファイルパスには file:// を付ける。
    /// </summary>
    public static string ConvertPathForWWW(string s_path)
    {
        if (string.IsNullOrEmpty(s_path))
        {
            return s_path;
        }

        string lower = s_path.ToLower();
        // The scheme check is case-insensitive; anything already carrying one of these schemes
        // comes back unchanged.
        if (lower.StartsWith("http:") || lower.StartsWith("https:") || lower.StartsWith("file:") || lower.StartsWith("jar:"))
        {
            return s_path;
        }

        if (s_path.StartsWith("/"))
        {
            return "file://" + s_path;
        }
        return "file:///" + s_path;
    }
}
