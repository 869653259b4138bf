using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jigger
{
    /// <summary>
    /// Sorts lists by one comparer, with up to ConcurrentThreads partitions sorted at the same
    /// time. Every sort works on the list it is given and returns that list.
    /// </summary>
    public class Parallel<T>
    {
        private readonly IComparer<T> comparer;

        /// <summary>
        /// How many partitions are sorted at the same time; 1 or less sorts on the calling thread.
        /// </summary>
        public int ConcurrentThreads { get; set; }

        /// <summary>
        /// MergeInsertionSort sorts a partition smaller than this by insertion sort.
        /// </summary>
        public int InsertionSortBoundary { get; set; }

        public Parallel(IComparer<T> comparer)
        {
            this.comparer = comparer;
            ConcurrentThreads = Environment.ProcessorCount;
            InsertionSortBoundary = 16;
        }

        /// <summary>
        /// Quicksort with a three-way partition around the median of the items at a quarter, half
        /// and three quarters of the range, so input already in order and runs of equal keys stay
        /// n log n. Not stable.
        /// </summary>
        public List<T> MSQuickSort(List<T> list)
        {
            T[] items = list.ToArray();
            ParallelQuickSort(items, 0, items.Length, ConcurrentThreads);
            return CopyBack(list, items);
        }

        /// <summary>
        /// Stable merge sort.
        /// </summary>
        public List<T> MergeSort(List<T> list)
        {
            return MergeSort(list, 2);
        }

        /// <summary>
        /// Stable merge sort that sorts partitions below InsertionSortBoundary by insertion sort.
        /// </summary>
        public List<T> MergeInsertionSort(List<T> list)
        {
            return MergeSort(list, InsertionSortBoundary);
        }

        /// <summary>
        /// The stable sort: items with equal keys keep their input order.
        /// </summary>
        public List<T> Sort(List<T> list)
        {
            return MergeSort(list);
        }

        private List<T> MergeSort(List<T> list, int boundary)
        {
            T[] items = list.ToArray();
            ParallelMergeSort(items, new T[items.Length], 0, items.Length, ConcurrentThreads, boundary);
            return CopyBack(list, items);
        }

        private static List<T> CopyBack(List<T> list, T[] items)
        {
            list.Clear();
            list.AddRange(items);
            return list;
        }

        /// <summary>
        /// Sorts items[lo, hi) with buffer[lo, hi) as scratch. The range is split in proportion to
        /// the threads, so each of them sorts one partition of about the same size.
        /// </summary>
        private void ParallelMergeSort(T[] items, T[] buffer, int lo, int hi, int threads, int boundary)
        {
            if (threads <= 1)
            {
                MergeSort(items, buffer, lo, hi, boundary);
                return;
            }
            int leftThreads = threads / 2;
            int mid = lo + (int)((long)(hi - lo) * leftThreads / threads);
            Task left = Task.Run(() => ParallelMergeSort(items, buffer, lo, mid, leftThreads, boundary));
            ParallelMergeSort(items, buffer, mid, hi, threads - leftThreads, boundary);
            left.Wait();
            Merge(items, buffer, lo, mid, hi);
        }

        private void MergeSort(T[] items, T[] buffer, int lo, int hi, int boundary)
        {
            if (hi - lo < 2)
            {
                return;
            }
            if (hi - lo < boundary)
            {
                InsertionSort(items, lo, hi);
                return;
            }
            int mid = lo + (hi - lo) / 2;
            MergeSort(items, buffer, lo, mid, boundary);
            MergeSort(items, buffer, mid, hi, boundary);
            Merge(items, buffer, lo, mid, hi);
        }

        /// <summary>
        /// Merges the sorted runs items[lo, mid) and items[mid, hi); on equal keys the left run
        /// goes first, which keeps the sort stable.
        /// </summary>
        private void Merge(T[] items, T[] buffer, int lo, int mid, int hi)
        {
            Array.Copy(items, lo, buffer, lo, mid - lo);
            int i = lo, j = mid, k = lo;
            while (i < mid && j < hi)
            {
                items[k++] = comparer.Compare(items[j], buffer[i]) < 0 ? items[j++] : buffer[i++];
            }
            Array.Copy(buffer, i, items, k, mid - i);
        }

        private void InsertionSort(T[] items, int lo, int hi)
        {
            for (int i = lo + 1; i < hi; i++)
            {
                T item = items[i];
                int j = i;
                while (j > lo && comparer.Compare(items[j - 1], item) > 0)
                {
                    items[j] = items[j - 1];
                    j--;
                }
                items[j] = item;
            }
        }

        /// <summary>
        /// Sorts items[lo, hi), the two sides of each partition at the same time while threads are
        /// left.
        /// </summary>
        private void ParallelQuickSort(T[] items, int lo, int hi, int threads)
        {
            if (threads <= 1 || hi - lo < 2)
            {
                QuickSort(items, lo, hi);
                return;
            }
            int lt, gt;
            Partition(items, lo, hi, out lt, out gt);
            Task left = Task.Run(() => ParallelQuickSort(items, lo, lt, threads / 2));
            ParallelQuickSort(items, gt, hi, threads - threads / 2);
            left.Wait();
        }

        /// <summary>
        /// The smaller side of each partition recurses and the larger one loops, so the recursion
        /// stays within log n.
        /// </summary>
        private void QuickSort(T[] items, int lo, int hi)
        {
            while (hi - lo > 1)
            {
                int lt, gt;
                Partition(items, lo, hi, out lt, out gt);
                if (lt - lo < hi - gt)
                {
                    QuickSort(items, lo, lt);
                    lo = gt;
                }
                else
                {
                    QuickSort(items, gt, hi);
                    hi = lt;
                }
            }
        }

        /// <summary>
        /// Leaves items[lo, lt) below the pivot, items[lt, gt) equal to it and items[gt, hi) above
        /// it.
        /// </summary>
        private void Partition(T[] items, int lo, int hi, out int lt, out int gt)
        {
            T a = items[lo + (hi - lo) / 4], b = items[lo + (hi - lo) / 2], c = items[hi - 1 - (hi - lo) / 4];
            T pivot;
            if (comparer.Compare(a, b) < 0)
            {
                pivot = comparer.Compare(b, c) < 0 ? b : (comparer.Compare(a, c) < 0 ? c : a);
            }
            else
            {
                pivot = comparer.Compare(a, c) < 0 ? a : (comparer.Compare(b, c) < 0 ? c : b);
            }
            lt = lo;
            gt = hi;
            int i = lo;
            while (i < gt)
            {
                int order = comparer.Compare(items[i], pivot);
                if (order < 0)
                {
                    Swap(items, lt++, i++);
                }
                else if (order > 0)
                {
                    Swap(items, i, --gt);
                }
                else
                {
                    i++;
                }
            }
        }

        private static void Swap(T[] items, int x, int y)
        {
            T item = items[x];
            items[x] = items[y];
            items[y] = item;
        }
    }
}
