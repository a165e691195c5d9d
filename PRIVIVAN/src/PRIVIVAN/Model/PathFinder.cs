/*
 * A* search over any node type that lists its neighbours. Each Path is an immutable chain from its
 * last step back to the start, so branches share their common prefix and carry the accumulated
 * cost. FindPath always expands the queued path with the lowest cost plus estimate, skips nodes
 * already closed, and returns the first path that ends at the destination, or null if the
 * reachable nodes run out. The priority queue keeps a FIFO queue for each priority, so equal
 * priorities come out in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace PRIVIVAN.Model
{

    public class Path<Node> : IEnumerable<Node>
    {
        public Node LastStep { get; private set; }
        public Path<Node> PreviousSteps { get; private set; }
        public int TotalCost { get; private set; }

        private Path(Node lastStep, Path<Node> previousSteps, int totalCost)
        {
            LastStep = lastStep;
            PreviousSteps = previousSteps;
            TotalCost = totalCost;
        }

        public Path(Node start) : this(start, null, 0) { }

        public Path<Node> AddStep(Node step, int stepCost)
        {
            return new Path<Node>(step, this, TotalCost + stepCost);
        }

        /// <summary>
        /// Walks backwards, so it yields the destination first and the start last.
        /// </summary>
        public IEnumerator<Node> GetEnumerator()
        {
            for (Path<Node> p = this; p != null; p = p.PreviousSteps)
                yield return p.LastStep;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public static class PathFinder
    {
        public static Path<Node> FindPath<Node>(
            Node start, 
            Node destination, 
			// hack: call distance with parameters if diagonal or straight is checked
            Func<Node, Node, int> distance, 
            Func<Node, int> estimate) 
            where Node : IHasNeighbours
        {
            var closed = new HashSet<Node>();
            var queue = new PriorityQueue<int, Path<Node>>();
            queue.Enqueue(0, new Path<Node>(start));
            while (!queue.IsEmpty)
            {
                var path = queue.Dequeue();
                if (closed.Contains(path.LastStep))
                    continue;

                // The goal test runs at dequeue time, not when a neighbour is queued, so the
                // cheapest queued route to the destination wins when the estimate does not
                // overestimate.
                if (path.LastStep.Equals(destination))
				{
					return path;
				}

                closed.Add(path.LastStep);
                foreach (Node n in path.LastStep.Neighbours)
                {
                    int d = distance(path.LastStep, n);
                    var newPath = path.AddStep(n, d);
                    // Priority is the path cost so far plus the heuristic for the new node.
                    // Duplicate entries for one node are allowed and dropped later by the closed
                    // check.
                    queue.Enqueue(newPath.TotalCost + estimate(n), newPath);

                }
            }
            return null;
			
        }
    }

    class PriorityQueue<P, V>
    {
        private SortedDictionary<P, Queue<V>> list = new SortedDictionary<P, Queue<V>>();
        public void Enqueue(P priority, V value)
        {
            Queue<V> q;
            if (!list.TryGetValue(priority, out q))
            {
                q = new Queue<V>();
                list.Add(priority, q);
            }
            q.Enqueue(value);
        }
        /// <summary>
        /// Takes from the lowest key in the SortedDictionary and removes that key once its queue is
        /// empty, so IsEmpty stays accurate.
        /// </summary>
        public V Dequeue()
        {
            // will throw if there isn’t any first element!
            var pair = list.First();
            var v = pair.Value.Dequeue();
            if (pair.Value.Count == 0) // nothing left of the top priority.
                list.Remove(pair.Key);
            return v;
        }
        public bool IsEmpty
        {
            get { return !list.Any(); }
        }
    }
}
