/*
 * Holds the signed-in user's session in static fields; Reset clears every field except UID, and
 * isLogin treats any userId above zero as logged in.
 */
using UnityEngine;

namespace CA.Service
{
    public static class CAAccount
    {
        public static long userId;
        public static bool isGuest;
        public static string accessToken;
        public static string UID;

        public static void Reset()
        {
            emailId = null;
            userId = 0;
            isGuest = false;
            accessToken = null;
        }

        public static bool isLogin
        {
            get { return userId > 0; }
        }

        public static string emailId = null;
    }

}
