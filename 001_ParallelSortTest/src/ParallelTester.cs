/*
 * Tests a parallel sorting class on lists of integer keys paired with string values, where many
 * keys repeat. Before each test, MyTestInitialize creates a fresh list and a fresh sorter that
 * compares keys only. A test then fills the list with ManyStringAdder, runs one of the sort
 * methods, and passes the result to a validator that asserts on the order. The static modFactor
 * controls how many distinct keys ManyStringAdder produces, so any test that changes it has to set
 * it back.
 */
using System;
using System.Collections.Generic;
using Jigger;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Concurrent;

namespace Parallel.Sort.Test
{
    [TestClassAttribute]
    public class ParallelTester
    {
        private TestContext testContextInstance;
        /// <summary>
        /// Divisor shared by every test through ManyStringAdder. A larger value gives fewer
        /// distinct keys and more duplicates per key.
        /// </summary>
        public static int modFactor = 2;

        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }

        [ClassInitialize()]
        public static void MyClassInitialize(TestContext testContext)
        {
        }

        /// <summary>
        /// Static, and replaced before each test, so helpers and tests invoked from other tests all
        /// work on the current test's list and sorter.
        /// </summary>
        public static List<KeyValuePair<int, string>> stringDupesList;
        public static Parallel<KeyValuePair<int, string>> parallelDo;

        [TestInitialize()]
        public void MyTestInitialize()
        {
            stringDupesList = new List<KeyValuePair<int, string>>();
            // The sorter compares keys only, so entries with equal keys tie, and any order among
            // them comes from the sort algorithm itself.
            parallelDo = new Parallel<KeyValuePair<int, string>>(new KeyValueComparer<int, string>());
        }


        public void MyTestCleanup()
        {
            stringDupesList = null;
        }

        /// <summary>
        /// Checks that keys never decrease by comparing each element's key with the one before it.
        /// The first MoveNext seeds Key from the first element, so the loop starts at the second
        /// element.
        /// </summary>
        public void SortedListValidator<TKey, TValue>(List<KeyValuePair<TKey, TValue>> dupesList)
        {
            IEnumerator<KeyValuePair<TKey, TValue>> enumerator = dupesList.GetEnumerator();
            TKey Key;
            enumerator.MoveNext();
            Key = enumerator.Current.Key;
            while (enumerator.MoveNext())
            {
                Assert.AreNotEqual(Comparer<TKey>.Default.Compare(enumerator.Current.Key, Key), -1, "Sort sequence incorrect");
                Key = enumerator.Current.Key;
            }
        }

        /// <summary>
        /// Checks stable order. Keys must not decrease, and within a run of equal keys the values
        /// must not decrease under the default comparer for the value type.
        /// </summary>
        public void StableSortedListValidator<TKey, TValue>(List<KeyValuePair<TKey, TValue>> dupesList)
        {
            IEnumerator<KeyValuePair<TKey, TValue>> enumerator = dupesList.GetEnumerator();
            TKey Key;
            TValue Value;
            enumerator.MoveNext();
            Key = enumerator.Current.Key;
            Value = enumerator.Current.Value;
            while (enumerator.MoveNext())
            {
                // When the key matches the previous one, only the value order is checked. A change
                // of key is checked against key order instead.
                if (object.Equals(enumerator.Current.Key, Key))
                {
                    Assert.AreNotEqual(Comparer<TValue>.Default.Compare(enumerator.Current.Value, Value), -1, "Sort sequence incorrect");
                }
                else
                {
                    Assert.AreNotEqual(Comparer<TKey>.Default.Compare(enumerator.Current.Key, Key), -1, "Sort sequence incorrect");
                }
                Key = enumerator.Current.Key;
                Value = enumerator.Current.Value;
            }
        }

        [TestMethod]
        public void MSQuickSortTest()
        {
            ManyStringAdder(ref stringDupesList);
            SortedListValidator(parallelDo.MSQuickSort(stringDupesList));
        }


        /// <summary>
        /// Expected to fail. With few distinct keys, MSQuickSort does not leave equal-keyed values
        /// in the order StableSortedListValidator demands, so the assertion throws.
        /// </summary>
        [TestMethod]
        public void MSQuickSortStableTest_FAIL_EXPECTED()
        {
            modFactor = 10;
            try
            {
                // With count 93 and modFactor 10, iMax is 9, so the 93 entries share only keys 1
                // to 8.
                ManyStringAdder(ref stringDupesList, 93);
                StableSortedListValidator(parallelDo.MSQuickSort(stringDupesList));
            }
            finally
            {
                // Restored even when the assertion fails, since later tests read modFactor.
                modFactor = 2;
            }
        }

        /// <summary>
        /// Calls the failing test directly, against this test's freshly initialised list, to prove
        /// that its finally block puts modFactor back to 2.
        /// </summary>
        [TestMethod]
        public void MSQuickSortStableTestRestoresModFactorWhenItFails()
        {
            Assert.ThrowsExactly<AssertFailedException>(MSQuickSortStableTest_FAIL_EXPECTED);
            Assert.AreEqual(2, modFactor);
        }

        [TestMethod]
        public void MergeSortTest()
        {
            ManyStringAdder(ref stringDupesList);
            SortedListValidator<int, string>(parallelDo.MergeSort(stringDupesList));
        }

        [TestMethod]
        public void MergeSortTestNeighbouringEmptyStrings()
        {
            ManyStringAdder(ref stringDupesList);
            // Adds an empty-valued entry that reuses the first entry's key. The next two lines do
            // the same at the middle index: Count is 21 there, so index 10 is used, and then Count
            // is 22, so index 11 is used.
            stringDupesList.Add(new KeyValuePair<int,string>(stringDupesList[0].Key, String.Empty));
            stringDupesList.Add(new KeyValuePair<int, string>(stringDupesList[stringDupesList.Count / 2].Key, String.Empty));
            stringDupesList.Add(new KeyValuePair<int, string>(stringDupesList[stringDupesList.Count / 2].Key, String.Empty));
            SortedListValidator(parallelDo.Sort(stringDupesList));
        }

        [TestMethod]
        public void StableSortTest()
        {
            // count 10 with modFactor 2 gives iMax 5, so every entry's key falls between 1 and 4.
            ManyStringAdder(ref stringDupesList, 10);
            StableSortedListValidator(parallelDo.Sort(stringDupesList));
        }

        [TestMethod]
        public void StableSortTestOddCount()
        {
            // The extra entry makes 11 elements in total. Its empty value orders before any
            // non-empty value with the same key, so a stable result keeps it first among the key-1
            // entries.
            stringDupesList.Add(new KeyValuePair<int, string>(1, String.Empty));
            ManyStringAdder(ref stringDupesList, 10);
            StableSortedListValidator(parallelDo.Sort(stringDupesList));
        }

        [TestMethod]
        public void MergeInsertionSortTestOddCount()
        {
            stringDupesList.Add(new KeyValuePair<int, string>(1, String.Empty));
            ManyStringAdder(ref stringDupesList, 10);
            StableSortedListValidator(parallelDo.MergeInsertionSort(stringDupesList));
        }

        /// <summary>
        /// Sets the sorter's thread count for one MergeSort run, then puts back the previous count.
        /// Only key order is validated here.
        /// </summary>
        public void Threaded_StableOddSortTestHelper(int parallelThreads, int count)
        {
            int ParallelForEachThreads = parallelDo.ConcurrentThreads;
            parallelDo.ConcurrentThreads = parallelThreads;
            ManyStringAdder(ref stringDupesList, count);
            SortedListValidator(parallelDo.MergeSort(stringDupesList));
            parallelDo.ConcurrentThreads = ParallelForEachThreads;
        }

        [TestMethod]
        public void Thread_x1_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(1, 21);
        }

        [TestMethod]
        public void Thread_x2_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(2, 21);
        }

        [TestMethod]
        public void Thread_x3_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(3, 21);
        }

        [TestMethod]
        public void Thread_x4_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(4, 21);
        }

        [TestMethod]
        public void Thread_x5_StableOddSortTest()
        {
            // count 11 gives iMax 5 (keys 1 to 4), while the other thread tests use count 21 (iMax
            // 10, keys 1 to 9).
            Threaded_StableOddSortTestHelper(5, 11);
        }

        [TestMethod]
        public void Thread_x6_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(6, 21);
        }

        [TestMethod]
        public void Thread_x7_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(7, 21);
        }

        [TestMethod]
        public void Thread_x8_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(8, 21);
        }

        [TestMethod]
        public void Thread_x9_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(9, 21);
        }

        [TestMethod]
        public void Thread_x16_StableOddSortTest()
        {
            Threaded_StableOddSortTestHelper(16, 21);
        }

        /// <summary>
        /// Appends count entries to the list it is given and keeps what is already there. Values
        /// come from the loop counter i, from 1 to count.
        /// </summary>
        public static void ManyStringAdder(ref List<KeyValuePair<int, string>> dupesList, int count = 20)
        {
            // Seeding with count makes the keys the same on every run for a given count.
            Random rand = new Random(count);
            // rand.Next(1, iMax) returns keys from 1 to iMax - 1. For example, count 20 and
            // modFactor 2 give keys 1 to 9, so 20 entries must repeat keys. When iMax is 0 (count
            // below modFactor), Next throws.
            int iMax = count / modFactor;
            for (int i = 1; i < count + 1; i++)
            {
                string ThisString = i.ToString();
                // Every value is left-padded to 12 characters.
                ThisString = ThisString.PadLeft(12, '~');
                int jIndex = rand.Next(1, iMax);
                dupesList.Add(new KeyValuePair<int, string>(jIndex, ThisString));
            }
        }
    }

    /// <summary>
    /// Orders pairs by key alone using the key type's default comparer. Values are ignored, so
    /// pairs with equal keys compare as 0.
    /// </summary>
    public class KeyValueComparer<TKey, TValue> : IComparer<KeyValuePair<TKey, TValue>>
    {
        public int Compare(KeyValuePair<TKey, TValue> src, KeyValuePair<TKey, TValue> tgt)
        {
            return Comparer<TKey>.Default.Compare(src.Key, tgt.Key);
        }
    }
}
