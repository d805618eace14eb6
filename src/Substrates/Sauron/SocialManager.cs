/*
 * Holds a singleton SocialManager that exists only after Initialize runs; Instance is null before
 * that.
 */
using UnityEngine;

namespace Rebar.Sauron
{
    public class SocialManager
    {
        private SocialManager()
        {
        }

        public static SocialManager Instance { get; private set; }

        internal static void Initialize()
        {
            Instance = new SocialManager();
        }
    }
}
