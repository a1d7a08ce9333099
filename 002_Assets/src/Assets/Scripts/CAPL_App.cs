/*
 * Central static settings for the client: build constants, the CDN and server addresses, version
 * values supplied at runtime, and the platform, market and currency choices derived from them. The
 * Set methods store values that other code passes in after startup. The market-based properties
 * IAP_DISPLAY and MarketName both depend on IAP_MARKET, which here always yields Google Play, so
 * they currently resolve to USD and "GooglePlay".
 */
using CaGameLib;
using CA.UI.Shop;
using System;

namespace CA
{
    public static class CAApp
    {
        ///언어 선택
        public enum Lang
        {
            KR,
            EN,
        }
        ///앱 버전
        public const int VER_CLIENT = 1412;

        ///CDN 주소
        public static string URL_CDN { get; private set; }
        /// <summary>
        /// Appends a trailing slash so callers can append file names directly; for example "cdn/x"
        /// is stored as "cdn/x/". A null value is stored as null, and a value that already ends in
        /// a slash is kept as it is.
        /// </summary>
        public static void SetDownloadURL(string s)
        {
            if (s != null && !s.EndsWith("/"))
            {
                s += '/';
            }
            URL_CDN = s;
        }


        ///서버 버전
        public static string VER_SERVER { get; private set; }
        public static void SetServerVersion(string s)
        {
            VER_SERVER = s;
        }



        ///클라이언트 데이터 버전
        public static int VER_CLIENT_DATA { get; private set; }
        public static void SetClientDataVersion(int i)
        {
            VER_CLIENT_DATA = i;
        }

        ///윈도우 에디터에서 실행하는 지
        private static bool __hasCheckWindowEditor = ( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor );
        
        /// <summary>
        /// Returns a value computed once when the class is initialised, so the platform is checked
        /// only once.
        /// </summary>
        public static bool IS_WINDOW_EDITOR
        {
            get { return __hasCheckWindowEditor; }
        }
        public static bool IS_DEV_SERVER
        {
            // True only when url matches the fixed development address exactly, port and trailing
            // slash included; an override that omits the slash does not count.
            get { return url == "http://dev.game.example:5779/"; }
        }
        public static CONSTANT.DEVICE_PLATFORM PLATFORM_SERVER
        {
            get
            {
                // Any OS other than iOS, Android included, falls through to the Android platform
                // code.
                switch (GUnityPlatform.os)
                {
                    case GUnityPlatform.OS.IOS: return CONSTANT.DEVICE_PLATFORM.IOS;
                    case GUnityPlatform.OS.Android: return CONSTANT.DEVICE_PLATFORM.ANDROID;
                    default: return CONSTANT.DEVICE_PLATFORM.ANDROID;
                }
            }
        }

        public static CAIAP.CURRENCY IAP_DISPLAY
        {
            get
            {
                if(IAP_MARKET == AppMarket.ONESTORE)
                {
                    return CAIAP.CURRENCY.KRW;
                }
                else
                {
                    return CAIAP.CURRENCY.USD;
                }
            }
        }

        public static string MarketName
        {
            get
            {
                switch(IAP_MARKET)
                {
                    case AppMarket.APPLE_APPSTORE: return "iOS";
                    case AppMarket.GOOGLE_PLAY: return "GooglePlay";
                    case AppMarket.ONESTORE: return "OneStore";
                    default:return string.Empty;
                }
            }
        }

        public static bool DebugMode = false;
        public static string url
        {
            // Read on every access, so setting the CA_SERVER_URL environment variable overrides
            // the built-in server address; when it is unset, the fixed address is used.
            get { return System.Environment.GetEnvironmentVariable("CA_SERVER_URL") ?? "https://game.example/"; }
        }

        public static Lang lang = Lang.KR;

        public enum AppMarket
        {
            GOOGLE_PLAY = 0,
            APPLE_APPSTORE = 1,
            ONESTORE = 2,
        }

        public static AppMarket IAP_MARKET
        {
            get
            {
                return AppMarket.GOOGLE_PLAY;
            }
        }
    }
}
