/*
 * Carries one message: a required name, an optional sender object and an optional dictionary of
 * extra data, all fixed at construction. NotificationCenter routes it by name and sender.
 */
using System;
using System.Collections.Generic;

namespace Rebar.Util {
    public class Notification {
        public Notification(string name, object sender): this(name, sender, null) {
        }

        public Notification(string name, object sender, IDictionary<string, object> userInfo) {
            // Name is required because NotificationCenter looks it up in a dictionary keyed by
            // name; sender and userInfo may be null.
            if (name == null) {
                throw new System.ArgumentNullException("name");
            }
            Name = name;
            Sender = sender;
            UserInfo = userInfo;
        }

        public string Name {
            get;
            private set;
        }

        public object Sender {
            get;
            private set;
        }

        public IDictionary<string, object> UserInfo {
            get;
            private set;
        }

        public override string ToString() {
            return string.Format("[Notification: Name={0}, Sender={1}, UserInfo={2}]", Name, Sender, UserInfo);
        }
    }
}
