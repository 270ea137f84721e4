/*
 * Keeps a process-wide registry of delegate lists keyed by a reason string. Code subscribes with
 * AddToCb and later fires every subscriber of one reason through CallDelegates, passing a single
 * tag object. Lists are created on the first subscription for a reason. All of them live in one
 * static dictionary shared by every caller until RemoveCbList or ClearLists drops them.
 */
using System;
using System.Collections.Generic;

namespace Quavoria.Project
{
    public static class ApplicationCallback
    {
        /// <summary>
        /// Keys use the dictionary's default ordinal, case-sensitive comparison, so "Save" and
        /// "save" are separate reasons; a null reason makes the dictionary calls throw
        /// ArgumentNullException.
        /// </summary>
        private static Dictionary<string, CallbackList> m_cbLists = new Dictionary<string, CallbackList>();

        private class CallbackList
        {
            private List<ApplicationCallbackDelegate> m_CbList;

            public CallbackList()
            {
                m_CbList = new List<ApplicationCallbackDelegate>();
            }

            public void AddToCb(ApplicationCallbackDelegate cb)
            {
                // Duplicates are kept, so a delegate added twice runs twice on each call.
                m_CbList.Add(cb);
            }

            public void RemoveCb(ApplicationCallbackDelegate cb)
            {
                // List.Remove drops only the first matching entry, so one call undoes exactly one
                // AddToCb of that delegate.
                if (m_CbList.Contains(cb))
                    m_CbList.Remove(cb);
            }

            public void CallDelegates(object tag)
            {
                // Delegates run in subscription order; a delegate that adds or removes callbacks
                // for the same reason while it runs makes this foreach throw
                // InvalidOperationException.
                foreach (ApplicationCallbackDelegate deg in m_CbList)
                {
                    deg(tag);
                }
            }
        }

        public static void AddToCb(string cbReason, ApplicationCallbackDelegate cb)
        {
            if (!m_cbLists.TryGetValue(cbReason, out var list))
            {
                list = new CallbackList();
                m_cbLists[cbReason] = list;
            }

            list.AddToCb(cb);
        }

        public static void RemoveCbList(string cbReason)
        {
            // Drops the whole list for the reason; an unknown reason is ignored.
            if (m_cbLists.TryGetValue(cbReason, out var list))
                m_cbLists.Remove(cbReason);
        }

        public static void RemoveFromCbList(string cbReason, ApplicationCallbackDelegate cb)
        {
            if (m_cbLists.TryGetValue(cbReason, out var list))
                list.RemoveCb(cb);
        }

        public static void CallDelegates(string cbReason, object tag)
        {
            // An unknown reason, or one whose list was removed, fires nothing and raises no error.
            if (m_cbLists.TryGetValue(cbReason, out CallbackList element))
            {
                element.CallDelegates(tag);
            }
        }

        public static void ClearLists()
        {
            if( m_cbLists.Count > 0 )
                m_cbLists.Clear();
        }
    }
}
