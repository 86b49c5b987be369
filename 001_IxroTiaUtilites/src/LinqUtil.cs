using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IxroTia.Utilites
{
    public static class LinqUtil
    {
        public static IEnumerable<IEnumerable<T>> GetCartesianProduct<T>(params IEnumerable<T>[] spaces)
        {
            return CartesianProduct(new List<T>(), spaces.ToList());
        }

        /// <summary>
        /// Generates an enumerable of all possible combinations of the elements selected
        /// from among the given sets. The count of the result = pdt(count(x) for x in sets).
        /// </summary>
        private static IEnumerable<IEnumerable<T>> CartesianProduct<T>(List<T> accumulatedSpaceElements, List<IEnumerable<T>> remainingSpaces)
        {
            if (remainingSpaces.Count > 0)
            {
                IEnumerable<T> currentSpace = remainingSpaces[0];
                List<IEnumerable<T>> tempRemainingSpaces = remainingSpaces.GetRange(1, remainingSpaces.Count - 1);
                foreach (T element in currentSpace)
                {
                    // A new list per element keeps yielded combinations from sharing one buffer,
                    // so a combination the caller holds stays unchanged after the next is
                    // produced.
                    List<T> tempAccumulatedElements = new List<T>(accumulatedSpaceElements){element};
                    // Results reach the caller in order: every element of the first set is paired
                    // with every combination of the later sets before the next element of the
                    // first set is taken.
                    foreach (IEnumerable<T> combination in CartesianProduct(tempAccumulatedElements, tempRemainingSpaces))
                    {
                        yield return combination;
                    }
                }
            }
            else
            {
                // With no sets given, exactly one empty combination is yielded. If any set is
                // empty, nothing is yielded at all.
                yield return accumulatedSpaceElements;
            }
        }

        /// <summary>
        /// Generates a collection of collections each containing one of the possible subsets of the
        /// given set starting from the empty subset, to the set itself. Includes the empty subset. The
        /// size of the result = 2^(size of set).
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetAllSubsets<T>(IEnumerable<T> set)
        {
            for (int rank = 0; rank <= set.Count(); rank++)
            {
                foreach (IEnumerable<T> subset in GetSubsetsOfRank(set, rank))
                {
                    yield return subset;
                }
            }
        }

        /// <summary>
        /// Generates a collection of collections each containing one of the possible non-empty subsets of the
        /// given set starting from all single element subsets, to the set itself. Excludes the empty subset.
        /// The size of the result = 2^(size of set) - 1.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetAllNonEmptySubsets<T>(IEnumerable<T> set)
        {
            for (int rank = 1; rank <= set.Count(); rank++)
            {
                foreach (IEnumerable<T> subset in GetSubsetsOfRank(set, rank))
                {
                    yield return subset;
                }
            }
        }

        private static IEnumerable<IEnumerable<T>> GetSubsetsOfRank<T>(IEnumerable<T> set, int rank)
        {
            if (rank == 0)
            {
                yield return new T[0];
                yield break;
            }
            
            // Only later elements are passed down, so each subset is produced once with elements
            // in source order. For example, {a,b,c} at rank 2 gives ab, ac, bc.
            for (int i = 0; i < set.Count(); i++)
            {                
                // suppose the current element is chosen,
                // subsets of the given rank containing the
                // current element must contain rank-1 elements from the rest of the set
                foreach (IEnumerable<T> subset in GetSubsetsOfRank(set.Skip(i+1), rank-1))
                {
                    // The returned subset is lazy: each Skip/Take/Concat re-enumerates the source,
                    // so a source that changes or can only be read once gives different or missing
                    // elements when the subset is read later.
                    yield return set.Skip(i).Take(1).Concat(subset);
                }
            }
        }

        public static bool ContainsSameElements<T>(IEnumerable<T> set1, IEnumerable<T> set2)
        {
            // Equal counts plus containment ignore multiplicity: {1,1,2} and {1,2,2} compare as
            // the same.
            if (set1.Count() != set2.Count())
            {
                return false;
            }

            foreach (T element in set1)
            {
                if (!set2.Contains(element))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
