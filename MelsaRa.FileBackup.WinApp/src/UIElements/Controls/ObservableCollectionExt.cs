/*
 * Sorts an ObservableCollection in place. It orders the items into a separate array by key, then
 * clears the collection and re-adds them. Bound views therefore see one reset notification
 * followed by one add notification per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls {
    public static class ObservableCollectionExt {
        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> source, Func<TSource, TKey> keySelector,
                    IComparer<TKey> comparer) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            // The sorted copy must be taken before Clear, because OrderBy is lazy and ToArray
            // materialises it; OrderBy is stable, so equal keys keep their current order.
            TSource[] sortedArray;
            if (comparer == null) {
                sortedArray = source.OrderBy(keySelector).ToArray();
            } else {
                sortedArray = source.OrderBy(keySelector, comparer).ToArray();
            }
            source.Clear();
            foreach (var t in sortedArray) {
                source.Add(t);
            }
        }
    }
}
