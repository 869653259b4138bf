using System;
using System.Collections.Generic;
using Jigger;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Parallel.Sort.Test
{
    /// <summary>
    /// Sorts a few thousand items, so that every thread's partition is split and merged further,
    /// which ParallelTester's small inputs do not reach.
    /// </summary>
    [TestClass]
    public class LargeInputTester
    {
        private readonly ParallelTester validators = new ParallelTester();

        private static Parallel<KeyValuePair<int, string>> Sorter(bool oneThread)
        {
            Parallel<KeyValuePair<int, string>> sorter = new Parallel<KeyValuePair<int, string>>(new KeyValueComparer<int, string>());
            if (oneThread)
            {
                sorter.ConcurrentThreads = 1;
            }
            return sorter;
        }

        /// <summary>
        /// Sorts a fresh list of 5000 items and checks that the same list comes back in key order,
        /// holding the same items, and with equal keys in input order when stable is set.
        /// </summary>
        private void Check(Func<List<KeyValuePair<int, string>>, List<KeyValuePair<int, string>>> sort, bool stable)
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            ParallelTester.ManyStringAdder(ref list, 5000);
            List<KeyValuePair<int, string>> original = new List<KeyValuePair<int, string>>(list);
            List<KeyValuePair<int, string>> sorted = sort(list);
            Assert.AreSame(list, sorted);
            CollectionAssert.AreEquivalent(original, sorted);
            if (stable)
            {
                validators.StableSortedListValidator(sorted);
            }
            else
            {
                validators.SortedListValidator(sorted);
            }
        }

        [TestMethod]
        public void EverySortOrdersManyItemsOnDefaultAndOneThread()
        {
            foreach (bool oneThread in new[] { false, true })
            {
                Check(list => Sorter(oneThread).MSQuickSort(list), false);
                Check(list => Sorter(oneThread).MergeSort(list), true);
                Check(list => Sorter(oneThread).MergeInsertionSort(list), true);
                Check(list => Sorter(oneThread).Sort(list), true);
            }
        }

        [TestMethod]
        public void MSQuickSortOrdersListAlreadyInOrder()
        {
            foreach (bool oneThread in new[] { false, true })
            {
                Check(list => Sorter(oneThread).MSQuickSort(Sorter(oneThread).MSQuickSort(list)), false);
            }
        }
    }
}
