/*
 * Routes named notifications from posters to registered handler methods. AddObserver files each
 * registration as a Row in exactly one of four buckets, chosen by whether a name and a sender were
 * given. It also lists the Row under its observer in observerLookupTable, so RemoveObserver can
 * find it. PostNotification gathers matching rows under the lock, then invokes them outside it
 * through reflection. Rows hold observer and sender by weak reference, so a collected observer is
 * skipped at post time, and every table read or write locks on the center instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rebar.Util {
    public class NotificationCenter {
        /// <summary>
        /// A Row stores the handler's Method and Target separately and rebinds them with reflection
        /// when posting.
        /// </summary>
        public delegate void NotificationHandler(Notification note);

        /// <summary>
        /// Shared instance; other instances can still be created, and each keeps its own separate
        /// tables.
        /// </summary>
        private static readonly NotificationCenter defaultCenter = new NotificationCenter();

        /// <summary>
        /// Maps each observer token returned by AddObserver to all of its rows, whichever bucket
        /// each row lives in; RemoveObserver starts from here. A null lookup result is treated as
        /// no entry.
        /// </summary>
        private readonly WeakIdentityDictionary<object, List<Row>> observerLookupTable = new WeakIdentityDictionary<object, List<Row>>();

        /// <summary>
        /// Rows registered with neither name nor sender; they match every notification.
        /// </summary>
        private readonly List<Row> noNameNoSender = new List<Row>();

        /// <summary>
        /// Rows with a name but no sender, keyed by name.
        /// </summary>
        private readonly Dictionary<string, List<Row>> noSenderTable = new Dictionary<string, List<Row>>();

        /// <summary>
        /// Rows with a sender but no name, keyed by the sender object.
        /// </summary>
        private readonly WeakIdentityDictionary<object, List<Row>> noNameTable = new WeakIdentityDictionary<object, List<Row>>();

        /// <summary>
        /// Rows with both sender and name, looked up first by sender and then by name.
        /// </summary>
        private readonly WeakIdentityDictionary<object, Dictionary<string, List<Row>>> table = new WeakIdentityDictionary<object, Dictionary<string, List<Row>>>();

        public static NotificationCenter DefaultCenter {
            get {
                return defaultCenter;
            }
        }

        public object AddObserver(NotificationHandler observerMethod, string notificationName) {
            return AddObserver(observerMethod, notificationName, null);
        }

        /// <summary>
        /// Returns the observer token: the delegate's target, or for a static method its declaring
        /// Type. Registering the same handler twice adds a second Row, so it is invoked twice per
        /// matching post.
        /// </summary>
        public object AddObserver(NotificationHandler observerMethod, string notificationName, object notificationSender, bool rethrowInvocationExceptions = false) {
            if (observerMethod == null) {
                throw new System.ArgumentNullException();
            }
            var observer = observerMethod.Target;
            // Static handlers have no target, so the declaring Type stands in as the observer, and
            // all static handlers of that type share one token.
            if (observer == null) {
                observer = observerMethod.Method.DeclaringType;
            }
            var row = new Row(observer, observerMethod.Method, notificationName, notificationSender, rethrowInvocationExceptions);
            lock(this) {
                var rows = observerLookupTable[observer];
                if (rows == null) {
                    rows = new List<Row>();
                    observerLookupTable[observer] = rows;
                }
                // Each row goes into observerLookupTable and into exactly one bucket, so
                // PostNotification can collect from all four buckets without posting a row twice.
                rows.Add(row);

                // Bucket choice: no name and no sender goes to noNameNoSender, sender only to
                // noNameTable, name only to noSenderTable, and both to table. For example,
                // AddObserver(h, "Saved", doc) lands in table[doc]["Saved"].
                if (notificationName == null) {
                    if (notificationSender == null) {
                        // No name, no sender. Receives all.
                        noNameNoSender.Add(row);
                    } else {
                        // No name, with sender
                        var rowsBySender = noNameTable[notificationSender];
                        if (rowsBySender == null) {
                            rowsBySender = new List<Row>();
                            noNameTable[notificationSender] = rowsBySender;
                        }
                        rowsBySender.Add(row);
                    }
                } else if (notificationSender == null) {
                    // With name, no sender
                    List<Row> rowsByName;
                    if (!noSenderTable.TryGetValue(notificationName, out rowsByName)) {
                        rowsByName = new List<Row>();
                        noSenderTable[notificationName] = rowsByName;
                    }
                    rowsByName.Add(row);
                } else {
                    // With name and sender
                    var nameToListTable = table[notificationSender];
                    if (nameToListTable == null) {
                        nameToListTable = new Dictionary<string, List<Row>>();
                        table[notificationSender] = nameToListTable;
                    }
                    List<Row> rowsBySenderAndName;
                    if (!nameToListTable.TryGetValue(notificationName, out rowsBySenderAndName)) {
                        rowsBySenderAndName = new List<Row>();
                        nameToListTable[notificationName] = rowsBySenderAndName;
                    }
                    rowsBySenderAndName.Add(row);
                }
            }

            return observer;
        }

        public void PostNotification(Notification notification) {
            var notificationName = notification.Name;
            var notificationSender = notification.Sender;

            // Candidates are copied here under the lock and invoked after it is released. A
            // handler that adds or removes observers changes the tables, not this list, so its
            // change takes effect from the next post. Candidates run as catch-all rows first, then
            // name-only, sender-only and name-and-sender rows, each in registration order.
            var candidates = new List<Row>();

            lock (this) {
                // Notifications that fire on all names and senders get to go first.
                candidates.AddRange(noNameNoSender);

                // Notifications that get fired no matter what the sender is.
                List<Row> rows;
                if (noSenderTable.TryGetValue(notificationName, out rows)) {
                    candidates.AddRange(rows);
                }

                // Notification on this sender, regardless of name
                if (notificationSender != null) {
                    // The sender-keyed buckets are checked only when the notification has a
                    // sender; a post without a sender reaches only the first two buckets.
                    rows = noNameTable[notificationSender];
                    if (rows != null) {
                        candidates.AddRange(rows);
                    }

                    // Notification on this sender and this name
                    Dictionary<string, List<Row>> nameToListTable;
                    nameToListTable = table[notificationSender];
                    if (nameToListTable != null && nameToListTable.TryGetValue(notificationName, out rows)) {
                        candidates.AddRange(rows);
                    }
                }
            }

            // If a row rethrows a handler exception, this loop stops and the remaining candidates
            // are not invoked for this notification.
            foreach (var row in candidates) {
                row.Post(notification);
            }
        }

        public void PostNotification(string notificationName, object notificationSender) {
            PostNotification(new Notification(notificationName, notificationSender));
        }

        public void PostNotification(string notificationName, object notificationSender, Dictionary<string, object> userInfo) {
            PostNotification(new Notification(notificationName, notificationSender, userInfo));
        }

        // Asynchronous methods. These must run on the main thread but can be called from any thread.
        public void PostNotificationOnMainThread(Notification note) {
            var removeMindWarpedVariableCapturing = new Action(delegate {
                PostNotification(note);
            });
            // On the main thread the post runs immediately and synchronously; from any other
            // thread the same closure is handed to ThreadingUtil to run on the Unity main thread.
            if (ThreadingUtil.Instance.IsMainThread) {
                removeMindWarpedVariableCapturing();
            }
            else {
                ThreadingUtil.Instance.RunOnUnityMainThread(removeMindWarpedVariableCapturing, 0);
            }
        }

        public void PostNotificationOnMainThread(string notificationName, object notificationSender, Dictionary<string, object> userInfo = null) {
            var removeMindWarpedVariableCapturing = new Action(delegate {
                PostNotification(notificationName, notificationSender, userInfo);
            });
            // Same dispatch as the overload above, except that the Notification object is built
            // only when the closure runs.
            if (ThreadingUtil.Instance.IsMainThread) {
                removeMindWarpedVariableCapturing();
            }
            else {
                ThreadingUtil.Instance.RunOnUnityMainThread(removeMindWarpedVariableCapturing, 0);
            }
        }

        /// <summary>
        /// With no name and no sender, every registration of the observer matches and is removed.
        /// </summary>
        public void RemoveObserver(object notificationObserver) {
            RemoveObserver(notificationObserver, null, null);
        }

        /// <summary>
        /// Removes rows with this name whatever their sender.
        /// </summary>
        public void RemoveObserver(object notificationObserver, string notificationName) {
            RemoveObserver(notificationObserver, notificationName, null);
        }

        /// <summary>
        /// notificationObserver must be the token AddObserver returned: the handler's target or,
        /// for static handlers, its declaring Type.
        /// </summary>
        public void RemoveObserver(object notificationObserver, string notificationName, object notificationSender) {
            lock (this) {
                var observerRows = observerLookupTable[notificationObserver];
                if (observerRows != null) {
                    IList<Row> doomedRows = null;
					foreach(var r in observerRows) {
                        // When a sender is given, rows without a sender never match. A row matches
                        // when its sender is that exact object or has already been collected.
                        if (notificationSender != null) {
                            if(r.sender == null) continue;
                            var sender = r.sender.Target;
                            // if the sender is null, but we're removing a certain sender, this is a ghost observer
                            // that'll get cleaned up soon. Just remove the observer.
                            if (sender != notificationSender && sender != null)
                                continue;
                        }
                        // A null name matches every row; otherwise only rows registered with that
                        // exact name match, so rows registered without a name survive a named
                        // removal.
                        if (notificationName == null || (r.name != null && r.name.Equals(notificationName)))
                        {
                            // Matches are gathered first and removed afterwards because
                            // observerRows cannot be modified while the foreach is walking it.
                            if (doomedRows == null)
                                doomedRows = new List<Row>();
                            doomedRows.Add(r);
                        }
                    }
                    if (doomedRows != null) {
                        // Rows leave the observer's list here and their buckets through removeRow;
                        // once the list is empty, the observer's entry is dropped.
                        observerRows.RemoveAll((r) => doomedRows.Contains(r));
                        foreach (var doomed in doomedRows) {
                            removeRow(doomed);
                        }
                        if (observerRows.Count == 0) {
                            observerLookupTable.Remove(notificationObserver);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlinks one row from its observer's list and from the single bucket its name and sender
        /// put it in. Lists and dictionaries left empty are deleted, so the tables keep no empty
        /// entries. A missing bucket entry is logged as an inconsistency rather than thrown.
        /// </summary>
        private void removeRow(Row r) {
            var observer = r.observer.Target;
            if (observer != null) {
                var observerRows = observerLookupTable[observer];
                if (observerRows != null) {
                    observerRows.Remove(r);
                    if (observerRows.Count == 0) {
                        observerLookupTable.Remove(observer);
                    }
                }
            }

            if (r.sender == null) {
                if (r.name == null) {	// remove a no name no sender observer
                    noNameNoSender.Remove(r);
                } else {
                    List<Row> rows;
                    if (noSenderTable.TryGetValue(r.name, out rows)) {
                        rows.Remove(r);
                        if (rows.Count == 0) {
                            noSenderTable.Remove(r.name);
                        }
                    } else {
                        Debug.LogError("Inconsistency detected in Notification Center: active observer not present in noSenderTable for " + r.name);
                    }
                }
            } else { // with sender
                var sender = r.sender.Target;
                // With the sender collected there is no key to find its bucket by, so the method
                // returns here without touching the buckets.
                if (sender == null) {   // garbage collected, no need to remove it.
                    return;
                }
                if (r.name == null) {
                    var namelessTable = noNameTable[sender];
                    if (namelessTable != null) {
                        namelessTable.Remove(r);
                        if (namelessTable.Count == 0) {
                            noNameTable.Remove(sender);
                        }
                    }
                    else {
                        Debug.LogError("Inconsistency detected in Notification Center: active observer not present in noNameTable for " + sender);
                    }
                } else {
                    var nameToListTable = table[sender];
                    if (nameToListTable == null) {
                        Debug.LogError("Inconsistency detected in Notification Center: active observer not present in table for " + sender + ": " + r.name);
                    } else {
                        List<Row> rows;
                        if (nameToListTable.TryGetValue(r.name, out rows)) {
                            rows.Remove(r);
                            if (rows.Count == 0) {
                                nameToListTable.Remove(r.name);
                                // Emptied inner dictionaries are removed too, so table holds only
                                // senders that still have at least one named row.
                                if (nameToListTable.Count == 0) {
                                    table.Remove(sender);
                                }
                            }
                        } else {
                            Debug.LogError("Inconsistency detected in Notification Center: active observer not present in senderNameToListTable for " + sender + ": " + r.name);
                        }
                    }
                }
            }
        }

        // Represents a registered observer/selector/sender/name tuple. The sender and observer are kept using
        // weak references.
        private class Row {
            /// <summary>
            /// Held weakly so the registration does not keep the observer alive; Post skips the row
            /// once Target is null.
            /// </summary>
            public System.WeakReference observer;
            /// <summary>
            /// The handler method, bound to observer.Target again on every post.
            /// </summary>
            public MethodInfo selector;
            public string name;
            /// <summary>
            /// Null when the row was registered without a sender; removeRow and RemoveObserver use
            /// this to tell the bucket kinds apart.
            /// </summary>
            public System.WeakReference sender;
            /// <summary>
            /// When true, a handler's exception escapes Post after being logged, instead of only
            /// being logged.
            /// </summary>
            public bool RethrowInvocationExceptions;

            public Row(object notificationObserver, MethodInfo notificationSelector, string notificationName, object notificationSender, bool rethrowExceptions) {
                observer = new WeakReference(notificationObserver);
                selector = notificationSelector;
                name = notificationName;
                sender = notificationSender != null ? new WeakReference(notificationSender) : null;
                RethrowInvocationExceptions = rethrowExceptions;
            }

            public void Post(Notification note) {
                var observerObject = observer.Target;
                if (observerObject != null) {
                    try {
                        // Reflection wraps anything the handler throws in
                        // TargetInvocationException. The other catches cover reflection failures,
                        // such as a method that cannot take one Notification argument, and are
                        // only logged.
                        selector.Invoke(observerObject, new object[] { note });
                    }
                    catch (TargetException te) {
                        Debug.LogError(te);
                    }
                    catch (ArgumentException ae) {
                        Debug.LogError(ae);
                    }
                    catch (TargetParameterCountException pe) {
                        Debug.LogError(pe);
                    }
                    catch (MethodAccessException mae) {
                        Debug.LogError(mae);
                    }
                    catch (InvalidOperationException ioe) {
                        Debug.LogError(ioe);
                    }
                    catch (NotSupportedException nse) {
                        Debug.LogError(nse);
                    }
                    catch (TargetInvocationException tie) {
                        Debug.LogError("Exception raised during posting of notification " + note.Name);
                        Debug.LogError(tie.GetBaseException());
                        if (RethrowInvocationExceptions) {
                            // Throws the handler's innermost exception rather than the reflection
                            // wrapper.
                            throw tie.GetBaseException();
                        }
                    }
                }
            }
        }
    }
}
