// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): forwards to the active platform.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private sealed class NoUser : ILocalUser
        {
            public bool authenticated => false;

            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }

        public static ISocialPlatform Active { get; set; }

        /// <summary>
        /// Without Active this gives a user that never signs in; Unity supplies a default platform.
        /// </summary>
        public static ILocalUser localUser => Active?.localUser ?? new NoUser();

        public static void ShowAchievementsUI()
        {
            Active?.ShowAchievementsUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
    }

    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}
