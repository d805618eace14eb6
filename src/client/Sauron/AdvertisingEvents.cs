using System;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron {
public class AdvertisingEvents {
    private AdvertisingEvents() {} // singleton
    private static AdvertisingEvents instance = new AdvertisingEvents();

    public class AdvertisingActionEventArgs : EventArgs {
        protected string ActionType {
            get; private set;
        }
        protected string ActionInfo {
            get; private set;
        }
        public bool Handled {
            get; set;
        }

        internal AdvertisingActionEventArgs(object sourceObj, string type, string info) {
            SourceObject = sourceObj;
            ActionType = type;
            ActionInfo = info;
        }

        public object SourceObject {
            get; private set;
        }
    }

    public class AdvertisingOpenURLEventArgs : AdvertisingActionEventArgs {
        internal AdvertisingOpenURLEventArgs(object sourceObj, string url) : base(sourceObj, "OpenURL", url) {}
        public string URL {
            get { return ActionInfo; }
        }
    }

    public class AdvertisingOpenStoreEventArgs : AdvertisingActionEventArgs {
        internal AdvertisingOpenStoreEventArgs(object sourceObj, string identifier = null) : base(sourceObj, "OpenStore", identifier) {}
        public string Identifier {
            get { return ActionInfo; }
        }
    }

    public class AdvertisingPurchaseEventArgs : AdvertisingActionEventArgs {
        internal AdvertisingPurchaseEventArgs(object sourceObj, string actionName, string productId = null) : base(sourceObj, actionName, productId) {}
        public string ProductId {
            get { return ActionInfo; }
        }
    }

    public class AdvertisingAppEventArgs : AdvertisingActionEventArgs {
        internal AdvertisingAppEventArgs(object sourceObj, string actionName, string actionInfo) : base(sourceObj, actionName, actionInfo) {}
        public new string ActionType {
            get { return base.ActionType; }
        }
        public new string ActionInfo {
            get { return base.ActionInfo; }
        }
    }

    public event EventHandler<AdvertisingOpenURLEventArgs> OpenURLAction;
    public event EventHandler<AdvertisingOpenStoreEventArgs> OpenStoreAction;
    public event EventHandler<AdvertisingActionEventArgs> RateAction;
    public event EventHandler<AdvertisingPurchaseEventArgs> PurchaseAction;
    public event EventHandler<AdvertisingPurchaseEventArgs> PurchaseNonconsumableAction;
    public event EventHandler<AdvertisingAppEventArgs> AppAction;

    public static AdvertisingEvents Instance {
        get { return instance; }
    }

    public bool ActivateAdvertisingAction(System.Object sourceObj, string action) {
        if(string.IsNullOrEmpty(action)) {
            return false;
        }

        var ind = action.IndexOf(':');
        string action_name = ind < 0 ? action : action.Substring(0, ind);
        string action_info = ind < 0 ? string.Empty : action.Substring(ind+1);

        // handle platform differences in the action string
        if(action_info.StartsWith(";") && action_info.Length > 1) {
            char platform_char = action_info[1];
            string platform = ";"+platform_char+
                #if UNITY_IOS
                    "ios="
                #else
                    "android="
                #endif
                ;
            var ind2 = action_info.IndexOf(platform);
            if(ind2 >= 0) {
                var start = ind2 + platform.Length;
                var end = action_info.IndexOf(";"+platform_char, start);
                if(end < 0) {
                    end = action_info.Length;
                }
                action_info = action_info.Substring(start, end-start);
            }
        }

        switch(action_name) {
            case "OpenURL": {
                if(!OnAdvertisingAction(OpenURLAction, new AdvertisingOpenURLEventArgs(sourceObj, action_info))) {
                    Application.OpenURL(action_info);
                }
                break;
            }
            case "OpenStore": {
                if(!OnAdvertisingAction(OpenStoreAction, new AdvertisingOpenStoreEventArgs(sourceObj, action_info))) {
                    Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore(action_info);
                }
                break;
            }
            case "Rate": {
                if(!OnAdvertisingAction(RateAction, new AdvertisingActionEventArgs(sourceObj, action_name, action_info))) {
                    RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);
                }
                break;
            }
            case "Purchase": {
                if(!OnAdvertisingAction(PurchaseAction, new AdvertisingPurchaseEventArgs(sourceObj, action_name, action_info))) {
                    IAP.purchaseConsumableProduct(action_info);
                }
                break;
            }
            case "PurchaseNonconsumable": {
                if(!OnAdvertisingAction(PurchaseNonconsumableAction, new AdvertisingPurchaseEventArgs(sourceObj, action_name, action_info))) {
                    IAP.purchaseNonconsumableProduct(action_info);
                }
                break;
            }
            default: {
                return OnAdvertisingAction(AppAction, new AdvertisingAppEventArgs(sourceObj, action_name, action_info));
            }
        }

        return true;
    }

    protected virtual bool OnAdvertisingAction<T>(EventHandler<T> handler, T e) where T : AdvertisingActionEventArgs {
        bool hasHandler = handler != null && handler.GetInvocationList().Length > 0;
        if(hasHandler) {
            handler(this, e);
        }
        return e.Handled;
    }

}
}
