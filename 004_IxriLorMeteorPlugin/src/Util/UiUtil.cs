/*
 * Queues work onto the WPF application's dispatcher and offers list extensions that add or clear
 * items there, which matters for collections bound to controls. Each of these returns at once: the
 * change happens later on the UI thread, and is silently skipped when there is no current
 * application or dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace IxriLor.MeteorPlugin.Util
{
    public static class UiUtil
    {
        /// <summary>
        /// Runs action on ui thread.
        /// </summary>
        public static void OnUi(Action action)
        {
            // BeginInvoke queues the action even when already on the UI thread, so the action
            // never runs inline.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null) return;
            dispatcher.BeginInvoke(action);
        }

        public static TList AddOnUi<TList, TValue>(this TList destination, TValue value) where TList : IList<TValue>
        {
            OnUi(() => destination.Add(value));
            // The list is returned before the add happens, so reading it straight away may not
            // show the new item.
            return destination;
        }

        public static TList AddRangeOnUi<TList, TValue>(this TList destination, IEnumerable<TValue> source) where TList : IList<TValue>
        {
            OnUi(() => destination.AddRange(source));
            return destination;
        }

        public static ICollection<T> ClearOnUi<T>(this ICollection<T> collection)
        {
            if (collection != null)
            {
                OnUi(collection.Clear);
            }
            return collection;
        }

        public static bool IsUiThread => Application.Current.Dispatcher.Thread == Thread.CurrentThread;
    }
}
