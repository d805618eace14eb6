/*
 * Caches session objects by ID and keeps the unpinned ones in a doubly linked recency list that
 * runs from oldest to newest. When the number of unpinned entries goes over capacity, the oldest
 * one is dropped. Get returns a cached value if it was updated after the requested time. Otherwise
 * it merges all requests for the same ID into one call to the subclass's Fetch, caches the result
 * and passes it to every waiting callback. Retain pins an entry so it is never evicted, and
 * Release puts it back as the newest. Subclasses supply Fetch and CreateNew.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// The interface for all team play object factories. Factories are object creation and
    /// or retrieval mechanisms that allow us to cache objects that have already been fetched.
    /// Therefore, a user on this platform may never get more than one copy of a given
    /// tournament. If the user fetches the tournament again, he will receive the same object
    /// back.
    /// </summary>
    public interface ITeamPlayObjectFactory<TID, TValue, TFetchHint> 
        where TValue : SessionObject
    {
        /// <summary>
        /// Delivers the object to the listener, either from the cache or after a fetch.
        /// </summary>
        void Get(TID objectID, DateTime timeRequirement, 
            TFetchHint fetchHint, TeamPlayCallback<TValue> listener);
    }

    public abstract class CachingObjectFactory<TID, TValue, TFetchHint> : ITeamPlayObjectFactory<TID, TValue, TFetchHint>
        where TValue : SessionObject
    {
        public CachingObjectFactory(TeamPlaySession session, int capacity)
        {
            this.Session = session;
            this.capacity = capacity;
        }

        public TeamPlaySession Session { get; private set; }

        /// <summary>
        /// Looking up an unpinned entry also marks it most recently used: it is unlinked from its
        /// place and appended after newest. Pinned entries and the current newest are returned
        /// without relinking. Returns null when the ID is not cached.
        /// </summary>
        public virtual TValue GetCached(TID objectID)
        {
            CacheEntry entry;
            if (cache.TryGetValue(objectID, out entry))
            {
                if (!entry.Retained && entry != newest)
                {
                    if (newest != null)
                    {
                        newest.Next = entry;
                    }
                    if (entry.Previous == null)
                    {
                        oldest = entry.Next;
                    }
                    else
                    {
                        entry.Previous.Next = entry.Next;
                    }
                    // Next is never null here, because an entry that is not newest always has a
                    // newer neighbour.
                    entry.Next.Previous = entry.Previous;
                    entry.Next = null;
                    entry.Previous = newest;
                    newest = entry;
                }

                return entry.Value;
            }
            return null;
        }

        public void Get(TID objectID, DateTime timeRequirement, 
            TFetchHint fetchHint, TeamPlayCallback<TValue> callback)
        {
            TValue value = GetCached(objectID);
            // The comparison is strict, so a value last updated exactly at timeRequirement counts
            // as stale and is fetched again. A cache hit is reported with a null response.
            if (value != null && timeRequirement < value.LastUpdate)
            {
                if( callback != null )
                {
                    callback( null, value );
                }
            }
            else
            {
                List<TeamPlayCallback<TValue>> callbacksList;
                // A pending list means a Fetch for this ID is already running, so the callback
                // joins it instead of starting another request.
                if (callbacks.TryGetValue(objectID, out callbacksList))
                {
                    if (callback != null)
                    {
                        callbacksList.Add(callback);
                    }
                }
                else
                {
                    callbacksList = new List<TeamPlayCallback<TValue>>();
                    // The list is registered before Fetch is called, so a Fetch that completes
                    // synchronously still finds the list and clears it.
                    callbacks.Add(objectID, callbacksList);
                    if (callback != null)
                    {
                        callbacksList.Add(callback);
                    }
                    Fetch(objectID, timeRequirement, fetchHint, delegate(
                        Response<TValue> response, TValue fetchedValue)
                        {
                            if (fetchedValue != null)
                            {
                                // A null result leaves any existing cache entry unchanged, but the
                                // listeners are still notified.
                                InsertIntoCache(objectID, fetchedValue);
                            }
                            // The pending list is removed before the listeners run, so a listener
                            // that calls Get again starts a fresh fetch rather than joining a
                            // finished one.
                            callbacks.Remove(objectID);
                            foreach (var listener in callbacksList)
                            {
                                // Each listener runs inside its own try, so one that throws does
                                // not stop the rest; the exception is logged.
                                try
                                {
                                    listener(response, fetchedValue);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// The created value goes through InsertIntoCache, so it counts toward capacity and can
        /// evict the oldest unpinned entry.
        /// </summary>
        public TValue GetCachedOrCreateNew(TID objectID)
        {
            TValue value = GetCached(objectID);
            if( value != null )
            {
                return value;
            }
            value = CreateNew(objectID);
            InsertIntoCache(objectID, value);
            return value;
        }

        /// <summary>
        /// Stores the value under the ID and, for unpinned entries, moves the entry to the newest
        /// end; a pinned entry only has its value replaced. Only a new ID raises the unpinned
        /// count, and at most one entry is evicted per insert. For example, with capacity 2,
        /// inserting A, B and then C raises the count to 3, so A (the oldest) is removed from the
        /// dictionary and B becomes oldest.
        /// </summary>
        void InsertIntoCache(TID objectID, TValue value)
        {
            CacheEntry entry;
            bool isNewEntry;
            if (cache.TryGetValue(objectID, out entry))
            {
                isNewEntry = false;
                entry.Value = value;
            }
            else
            {
                isNewEntry = true;
                entry = new CacheEntry();
                entry.Value = value;
                entry.ID = objectID;
            }

            if (!entry.Retained)
            {
                if (entry != newest)
                {
                    if (!isNewEntry)
                    {
                        if (entry.Previous == null)
                        {
                            oldest = entry.Next;
                        }
                        else
                        {
                            entry.Previous.Next = entry.Next;
                        }
                        entry.Next.Previous = entry.Previous;
                        entry.Next = null;
                    }
                    if (newest != null)
                    {
                        newest.Next = entry;
                    }
                    entry.Previous = newest;
                    newest = entry;
                    // When the list is empty, its first entry becomes both oldest and newest.
                    if (oldest == null)
                    {
                        oldest = entry;
                    }
                }
                cache[objectID] = entry;

                if (isNewEntry)
                {
                    ++nonretainedItems;
                    if (nonretainedItems > capacity)
                    {
                        cache.Remove(oldest.ID);
                        oldest = oldest.Next;
                        oldest.Previous = null;
                        --nonretainedItems;
                    }
                }
            }
        }

        /// <summary>
        /// Pins the value so it is never evicted. A new ID is stored already pinned and never joins
        /// the list or the count. An existing unpinned entry is unlinked, newest or oldest is
        /// updated if it was at an end, and the unpinned count drops by one. Retaining an entry
        /// that is already pinned only replaces its value.
        /// </summary>
        public void Retain(TID objectID, TValue value)
        {
            CacheEntry entry;
            bool isNewEntry;
            if (cache.TryGetValue(objectID, out entry))
            {
                isNewEntry = false;
            }
            else
            {
                isNewEntry = true;
                entry = new CacheEntry();
                entry.ID = objectID;
                entry.Retained = true;
                cache[objectID] = entry;
            }
            entry.Value = value;

            if (!entry.Retained)
            {
                // It's pinned in memory now, so remove it from the linked list of non-retained items
                entry.Retained = true;
                if (entry == newest)
                {
                    newest = entry.Previous;
                }
                if (entry == oldest)
                {
                    oldest = entry.Next;
                }
                if (entry.Next != null)
                {
                    entry.Next.Previous = entry.Previous;
                }
                if (entry.Previous != null)
                {
                    entry.Previous.Next = entry.Next;
                }
                entry.Next = null;
                entry.Previous = null;
                --nonretainedItems;
            }

        }

        /// <summary>
        /// Returns false only when the ID is not cached. A pinned entry is appended as newest and
        /// counted again, but no eviction runs here, so the unpinned count can stay above capacity.
        /// Releasing an unpinned entry changes nothing and returns true.
        /// </summary>
        public bool Release(TID objectID)
        {
            CacheEntry entry;
            if (cache.TryGetValue(objectID, out entry))
            {
                if (entry.Retained)
                {
                    // It's not pinned in memory, so add it to the linked list.
                    entry.Retained = false;
                    // It's the most recent now
                    entry.Previous = newest;
                    if (newest == null)
                    {
                        oldest = entry;
                    }
                    else
                    {
                        newest.Next = entry;
                    }
                    newest = entry;
                    ++nonretainedItems;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a local object for an ID that has no cached value; the result is cached
        /// immediately.
        /// </summary>
        protected abstract TValue CreateNew(TID objectID);

        /// <summary>
        /// Get passes in a handler that caches a non-null fetched value and notifies every callback
        /// queued for the ID.
        /// </summary>
        protected abstract void Fetch(
            TID objectID, 
            DateTime timeRequirement, 
            TFetchHint fetchHint,
            TeamPlayCallback<TValue> callback);

        /// <summary>
        /// A node of the recency list, where Next points toward newer entries and Previous toward
        /// older ones. Pinned entries keep Next null.
        /// </summary>
        protected class CacheEntry
        {
            public TID ID;
            public TValue Value;
            public bool Retained;
            public CacheEntry Next;
            public CacheEntry Previous;
        }

        /// <summary>
        /// The two ends of the unpinned list; both are null when the list is empty.
        /// </summary>
        CacheEntry newest;
        CacheEntry oldest;
        int capacity;
        /// <summary>
        /// Counts the entries in the unpinned list and is compared with capacity each time a new ID
        /// is inserted.
        /// </summary>
        int nonretainedItems;
        /// <summary>
        /// Holds every entry, pinned or not, so lookups also find pinned objects.
        /// </summary>
        protected Dictionary<TID, CacheEntry> cache = new Dictionary<TID, CacheEntry>();
        /// <summary>
        /// Callbacks waiting on a running fetch, keyed by ID. An ID is present only from the start
        /// of its Fetch until that Fetch completes.
        /// </summary>
        Dictionary<TID, List<TeamPlayCallback<TValue>>> callbacks = new Dictionary<TID, List<TeamPlayCallback<TValue>>>();
    }
}
