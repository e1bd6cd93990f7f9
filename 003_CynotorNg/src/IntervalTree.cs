/*
 * Builds a fixed augmented interval tree over inclusive BigInteger ranges and answers which ranges
 * contain a given point. The constructor picks a center endpoint and keeps the ranges that span it
 * at the node, in one list sorted by start and one sorted by end. Ranges lying wholly to one side
 * of the center go into left and right subtrees, built recursively. A node whose ranges all have
 * size one becomes a leaf that matches on exact start. Intersect walks one path down from the
 * root, collecting matches from each node's lists, then orders them by size, smallest first.
 */
namespace Cynotor.Ng
{
	using System;
	using System.Linq;
	using System.Numerics;
	using System.Collections.Generic;
	
	    /// <summary>
    /// IntervalTree is an Augmented Interval tree https://en.wikipedia.org/wiki/Interval_tree#Augmented_tree
    /// 
    /// Ranges: A definition of a Range is given by:
    ///  
    /// Point: Position in quotes e.g: 2, 5, 10, 50
    /// 
    ///  	   0   1   2   3   4   5   6   7   8   9   10
    ///        ------------------------------------------
    ///                   |-------------|
    ///                         |----------------------------|
    ///                         |-----------|
    ///                                           |-----------|
    ///        ------------------------------------------
    ///              |---------|
    ///                   
    ///  The main repsonsibility of the intervaltree is to find, fast which ranges contains a given point.
    ///  The result is sorted by size, smallest first.
    ///  
    /// References:
    ///	    The Wikipedia Page refer to this page https://en.wikipedia.org/wiki/Interval_tree#Augmented_tree
    /// </summary>
	    public class IntervalTree<T>
	    {
	        /// <summary>
	        /// Number of nodes in this subtree, counting this one, found by a recursive walk each
	        /// time it is read.
	        /// </summary>
	        int Branches
	        {
	            get
	            {
	                int Count = 0;
                    GetBranches(ref Count);
                    return Count;
	            }
	        }
	        /// <summary>
	        /// Both lists hold the same ranges: those spanning Center, or every range of a size-one
	        /// leaf.
	        /// </summary>
	        List<Range<T>> CenterStartSorted = new List<Range<T>>();
	        List<Range<T>> CenterEndSorted = new List<Range<T>>();
	        readonly IntervalTree<T> LeftTree;
            readonly IntervalTree<T> RightTree;
	        /// <summary>
	        /// Left at its default of zero on a leaf node, where it is never consulted.
	        /// </summary>
	        readonly BigInteger Center;
	        readonly bool LastBranch;

	        public IntervalTree(IEnumerable<Range<T>> Intervals)
	        {
	            // Check that the intervals are of size 1
	            bool SizeOneExists = Intervals.All(t => t.Size == 1);
                // All returns true on an empty input, so an empty tree becomes a leaf with empty
                // lists.
                LastBranch = SizeOneExists;

                if (!SizeOneExists)
                {
                    Center = FindCenter(Intervals);
                    List<Range<T>> InputLeft = new List<Range<T>>();
                    List<Range<T>> InputRight = new List<Range<T>>();
                    foreach (Range<T> Interval in Intervals)
                    {
                        // Each range spanning Center stays here. Because Center is itself an
                        // endpoint of some range, at least one range stays at every node, so each
                        // subtree gets fewer ranges and the recursion ends.
                        switch (GetLocation(Interval))
                        {
                            case Location.Left:
                                InputLeft.Add(Interval);
                                break;

                            case Location.Right:
                                InputRight.Add(Interval);
                                break;

                            case Location.Center:
                                AddToLists(Interval);
                                break;
                        }
                    }

                    if (InputLeft.Count > 0)
                        LeftTree = new IntervalTree<T>(InputLeft);
                    if (InputRight.Count > 0)
                        RightTree = new IntervalTree<T>(InputRight);
                }
                else
                {
                    foreach (Range<T> Interval in Intervals)
                    {
                        AddToLists(Interval);
                    }
                }
	            
	            
	            // Runs on leaves and inner nodes alike, since Intersect relies on both orders.
	            Sort();
	        }

	        public override string ToString()
	        {
	            return String.Format("IntervalTree: Left ({0}) Right ({1}) Center ({2}) Branches ({3})",
	                                 LeftTree == null ? 0 : LeftTree.Count, RightTree == null ? 0 : RightTree.Count,
	                                 CenterStartSorted.Count, Branches);
	        }

	        void GetBranches(ref int Count)
	        {
	            Count++;
	            if (LeftTree != null)
	                LeftTree.GetBranches(ref Count);
	            if (RightTree != null)
	                RightTree.GetBranches(ref Count);
	        }

	        /// <summary>
	        /// Example: ranges [2,5], [4,10], [8,9] give sorted points 2,4,5,8,9,10. Index 3 yields
	        /// 8, so [2,5] goes left while [4,10] and [8,9] stay at this node.
	        /// </summary>
	        BigInteger FindCenter(IEnumerable<Range<T>> Intervals)
	        {
	            List<BigInteger> SortedPoints = new List<BigInteger>(2*Intervals.Count());
	            foreach (Range<T> Range in Intervals)
	            {
	                SortedPoints.Add(Range.Start);
	                SortedPoints.Add(Range.End);
	            }
	            SortedPoints.Sort();
	                
                // With n ranges there are 2n points, so index n is the upper of the two middle
                // points.
                int CenterIndex = Intervals.Count();

	            return SortedPoints[CenterIndex];
	        }

	        void Sort()
	        {
	            // Compares through the sign of the difference, so large BigInteger gaps cannot
	            // overflow an int result.
	            CenterStartSorted.Sort((Range<T> r1, Range<T> r2) =>
	                {
	                    BigInteger Difference = r1.Start - r2.Start;
	                    if (Difference == 0)
	                        return 0;
	                    if (Difference > 0)
	                        return 1;

	                    return -1;
	                });

	            CenterEndSorted.Sort((Range<T> r1, Range<T> r2) =>
	                {
	                    BigInteger Difference = r1.End - r2.End;
	                    if (Difference == 0)
	                        return 0;
	                    if (Difference > 0)
	                        return 1;

	                    return -1;
	                });
	        }

	        enum Location
	        {
	            Left,
                Right,
                Center
	        }
            
            Location GetLocation(BigInteger Point)
	        {
	            // A point equal to Center goes Left; the Left scan below still finds every range
	            // here that starts at or before it.
	            return Point <= Center ? Location.Left : Location.Right;
	        }

            Location GetLocation(Range<T> Range)
	        {
	            // A range touching Center at either end counts as Center, so every stored range
	            // has Start <= Center <= End.
	            if (Range.End < Center)
	                return Location.Left;
	            if (Range.Start > Center)
	                return Location.Right;

	            return Location.Center;
	        }
	        
            void AddToLists(Range<T> Range)
	        {
	            CenterStartSorted.Add(Range);
	            CenterEndSorted.Add(Range);
	        }

	        /// <summary>
	        /// The result is a new list, sorted by ascending Size. List.Sort is unstable, so the
	        /// order among equal sizes is not fixed.
	        /// </summary>
	        public IEnumerable<Range<T>> Intersect(BigInteger Point)
	        {
	            List<Range<T>> Ranges = new List<Range<T>>();
	            Intersect(Ranges, Point);

                Ranges.Sort((Range<T> r1, Range<T> r2) =>
                {
                    if (r1.Size == r2.Size)
                        return 0;
                    return r1.Size > r2.Size ? 1 : -1;
                });
	            return Ranges;
	        }

	        void Intersect(List<Range<T>> Ranges, BigInteger Point)
	        {
	            IntervalTree<T> Current = this;
	            
                while (Current != null)
	            {
                    // Leaf ranges have size one, so a range matches only when Start equals the
                    // point. The start-sorted order lets the scan stop at the first larger start.
                    if (Current.LastBranch)
	                {
                        foreach (Range<T> Range in Current.CenterStartSorted)
                        {
                            if (Range.Start == Point)
                                Ranges.Add(Range);
                            else if (Range.Start > Point)
                                break;
                        }
	                    Current = null;
	                    continue;
	                }
	                
                    Location Location__ = Current.GetLocation(Point);
                    switch (Location__)
                    {
                        case Location.Left:
                            // Here Point <= Center <= End for every stored range, so only Start <=
                            // Point needs checking. The scan runs in ascending start order and
                            // stops at the first start past the point.
                            for (int i = 0; i < Current.CenterStartSorted.Count; i++)
                            {
                                Range<T> Range = Current.CenterStartSorted[i];
                                if (Point < Range.Start)
                                    break;

                                Ranges.Add(Range);
                            }
                            Current = Current.LeftTree;
                            continue;

                        case Location.Right:
                            // Here Start <= Center < Point for every stored range, so only End >=
                            // Point matters. The scan runs from the largest end down and stops at
                            // the first end below the point. Example: point 9 at center 8 takes
                            // [4,10], then [8,9].
                            for (int i = Current.CenterEndSorted.Count - 1; i >= 0; i--)
                            {
                                Range<T> Range = Current.CenterEndSorted[i];
                                if (Point > Range.End)
                                    break;

                                Ranges.Add(Range);
                            }

                            Current = Current.RightTree;
                            continue;

                        // GetLocation(BigInteger) returns only Left or Right, so this branch is
                        // not reached.
                        default:
                            continue;
                    }
	            }
	        }

            /// <summary>
            /// Total ranges stored in this subtree, summed recursively across nodes.
            /// </summary>
            public int Count
            {
                get
                {
                    int Count = CenterEndSorted.Count;
                    if (LeftTree != null)
                        Count += LeftTree.Count;
                    if (RightTree != null)
                        Count += RightTree.Count;
                    return Count;
                }
            }
	    }

	    public class Range<T>
	    {
	        public readonly BigInteger Start;
	        public readonly BigInteger End;
	        public readonly BigInteger Size;
	        public readonly T Value;

	        public Range(BigInteger Start, BigInteger End, T Value)
	        {
	            // Start equal to End is allowed and makes a one-point range.
	            if (End < Start)
                    throw new ArgumentException("End must be equal to or larger than Start", "End");

	            this.Start = Start;
	            this.End = End;
	            // Both ends are inclusive, so [2,5] has Size 4 and [3,3] has Size 1.
	            this.Size = End - Start + 1;

	            this.Value = Value;
	        }

	        public override string ToString()
	        {
	            return String.Format("Range{{{0}, {1}}} {2}", Start, End, Value);
	        }
	    }
}
