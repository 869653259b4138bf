/*
 * Times the sort methods against List.Sort on lists of 100 thousand, half a million, one million
 * and three million entries. GlobalSetUp builds each template list once with
 * ParallelTester.ManyStringAdder. Before each timed method, LocalSetUp restores the working lists
 * from those templates and creates a new sorter. Every timing therefore starts from the same
 * unsorted data and the same sorter settings, whatever earlier methods did to the lists or the
 * sorter.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Jigger;
using NTime.Framework;

namespace Parallel.Sort.Test
{
    [TimerFixture]
    public class TestClass
    {
        /// <summary>
        /// Sizes for the four data sets, used both as the array lengths and as the counts passed to
        /// ManyStringAdder.
        /// </summary>
        static int iSm = 100000;
        static int iMed = 500000;
        static int iLrg = 1000000;
        static int iXLrg = 3000000;
        /// <summary>
        /// Staging arrays, sized so that each template's CopyTo fills them exactly.
        /// </summary>
        public static KeyValuePair<int, string>[] smKPDupesList= new KeyValuePair<int, string>[iSm];
        public static KeyValuePair<int, string>[] medKPDupesList = new KeyValuePair<int, string>[iMed];
        public static KeyValuePair<int, string>[] lrgKPDupesList = new KeyValuePair<int, string>[iLrg];
        public static KeyValuePair<int, string>[] xlrgKPDupesList = new KeyValuePair<int, string>[iXLrg];
        public static List<KeyValuePair<int, string>> smDupesList, medDupesList, lrgDupesList, xlrgDupesList;
        public static List<KeyValuePair<int, string>> smCloneDupesList, medCloneDupesList, lrgCloneDupesList, xlrgCloneDupesList;
        public static Parallel<KeyValuePair<int, string>> parallelDo;

        [TimerFixtureSetUp]
        public void GlobalSetUp()
        {
            // The templates are built only here. Their keys depend on ParallelTester.modFactor at
            // the time this runs, and their content is fixed by the count-based seed.
            smCloneDupesList = new List<KeyValuePair<int, string>>();
            medCloneDupesList = new List<KeyValuePair<int, string>>();
            lrgCloneDupesList = new List<KeyValuePair<int, string>>();
            xlrgCloneDupesList = new List<KeyValuePair<int, string>>();

            ParallelTester.ManyStringAdder(ref smCloneDupesList, iSm);
            ParallelTester.ManyStringAdder(ref medCloneDupesList, iMed);
            ParallelTester.ManyStringAdder(ref lrgCloneDupesList, iLrg);
            ParallelTester.ManyStringAdder(ref xlrgCloneDupesList, iXLrg);
        }

        [TimerFixtureTearDown]
        public void GlobalTearDown()
        {
        }

        [TimerSetUp]
        public void LocalSetUp()
        {
            // ManyStringAdder adds exactly count entries, so each copy overwrites the whole array
            // and leaves no entries from a previous run.
            smCloneDupesList.CopyTo(smKPDupesList);
            medCloneDupesList.CopyTo(medKPDupesList);
            lrgCloneDupesList.CopyTo(lrgKPDupesList);
            xlrgCloneDupesList.CopyTo(xlrgKPDupesList);

            // New lists are built from the arrays, so a test that sorts or changes a working list
            // leaves the templates untouched.
            smDupesList = new List<KeyValuePair<int, string>>(smKPDupesList);
            medDupesList = new List<KeyValuePair<int, string>>(medKPDupesList);
            lrgDupesList = new List<KeyValuePair<int, string>>(lrgKPDupesList);
            xlrgDupesList = new List<KeyValuePair<int, string>>(xlrgKPDupesList);

            // A new sorter per timing means ConcurrentThreads and InsertionSortBoundary set by one
            // method do not carry into the next.
            parallelDo = new Parallel<KeyValuePair<int, string>>(new KeyValueComparer<int, string>());
        }

        [TimerTearDown]
        public void LocalTearDown()
        {
        }

        public void ListLoaderHelper()
        {
        }

        public TestClass()
        {
        }
        #region Performance Tests

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void ArrayListSortHalfMillion()
        {
            // Baseline using the framework's List.Sort with the same key-only comparer.
            medDupesList.Sort(new KeyValueComparer<int, string>());
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeInsertionSortListHalfMillionOneProcessor()
        {
            // Limits the sorter to one thread for this timing only. The AllProcessors variants
            // keep the setting of the freshly created sorter.
            parallelDo.ConcurrentThreads = 1;
            // Set explicitly in both MergeInsertionSort timings, so the one-thread and
            // default-thread runs differ only in thread count.
            parallelDo.InsertionSortBoundary = 30;
            parallelDo.MergeInsertionSort(medDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeInsertionSortListHalfMillionAllProcessors()
        {
            parallelDo.InsertionSortBoundary = 30;
            parallelDo.MergeInsertionSort(medDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MSQuickSortListHalfMillionOneProcessor()
        {
            parallelDo.ConcurrentThreads = 1;
            parallelDo.MSQuickSort(medDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MSQuickSortListHalfMillionAllProcessors()
        {
            parallelDo.MSQuickSort(medDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeSortListHalfMillionOneProcessor()
        {
            parallelDo.ConcurrentThreads = 1;
            parallelDo.MergeSort(medDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeSortListHalfMillionAllProcessors()
        {
            parallelDo.MergeSort(medDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MSQuickSortListTenthMillionAllProcessorsSortSameThrice()
        {
            // All three calls use the same list object within one timing. What the second and
            // third calls receive depends on whether the sort changes the list it is given.
            parallelDo.MSQuickSort(smDupesList);
            parallelDo.MSQuickSort(smDupesList);
            parallelDo.MSQuickSort(smDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeSortListTenthMillionAllProcessorsSortSameThrice()
        {
            parallelDo.MergeSort(smDupesList);
            parallelDo.MergeSort(smDupesList);
            parallelDo.MergeSort(smDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeSortListTenthMillionAllProcessors()
        {
            parallelDo.MergeSort(smDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeSortListMillionAllProcessors()
        {
            parallelDo.MergeSort(lrgDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MergeSortList3MillionAllProcessors()
        {
            parallelDo.MergeSort(xlrgDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MSQuickSortListTenthMillionAllProcessors()
        {
            parallelDo.MSQuickSort(smDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MSQuickSortListMillionAllProcessors()
        {
            parallelDo.MSQuickSort(lrgDupesList);
        }

        [TimerDurationTest(10, Unit = TimePeriod.Millisecond)]
        public void MSQuickSortList3MillionAllProcessors()
        {
            parallelDo.MSQuickSort(xlrgDupesList);
        }

        #endregion
    }
}
