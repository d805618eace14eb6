using UnityEngine;
using Rebar;

namespace Rebar.Ui
{
    public class DisableObjectForPlatform : MonoBehaviour
    {
        public bool DisableForAndroid;
        public bool DisableForiOS;
        public bool DisableForOther;


        private void Awake()
        {
            gameObject.SetActive(
                #if P31_DEVICEKIT_IOS
                (!DisableForiOS)
                #elif UNITY_ANDROID
                (!DisableForAndroid)
                #else
                (!DisableForOther)
                #endif
            );
        }
    }
}
