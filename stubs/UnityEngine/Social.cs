// Stand-in for Unity's engine API: UnityEngine.Social, the front of the social platform. The
// platform is Social.Active (a platform SDK such as Google Play Games sets it when activated);
// without one, the local user's sign-in fails, as on a device with no platform.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser
        {
            get { return Active == null ? null : Active.localUser; }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}
