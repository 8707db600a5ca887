/*
 * Array-backed binary min-heap of Node objects ordered by Distance, with a fixed capacity set at
 * construction. Each node's Index holds its current slot and is updated on every swap, so
 * DecreaseItem can restore order from a node's position after its Distance was lowered. Remove
 * sets the removed node's Index to -1.
 */
using System;

namespace LANLADOR.Foundation.Common
{
    class NodeMinHeap
    {
        private readonly Node[] _items;
        private int _nextFree;

        public NodeMinHeap(int maxItems)
        {
            if (maxItems <= 0)
            {
                throw new ArgumentException("maxItems");
            }
            _items = new Node[maxItems];
        }

        public void Add(Node item)
        {
            // Adding more than maxItems nodes runs past the array and throws
            // IndexOutOfRangeException.
            _items[_nextFree] = item;
            item.Index = _nextFree;
            Bubble(_nextFree);
            _nextFree++;
        }

        public Node Peek()
        {
            // Returns null on an empty heap, because unused and vacated slots hold null.
            return _items[0];
        }

        public Node Remove()
        {
            if (_nextFree == 0)
            {
                throw new IndexOutOfRangeException();
            }
            // The root is swapped with the last item and detached, then the new root is trickled
            // down to restore order.
            Swap(0, _nextFree - 1);
            Node returnValue = _items[_nextFree - 1];
            _items[_nextFree - 1] = null;
            _nextFree--;
            Trickle(0);
            returnValue.Index = -1;
            return returnValue;
        }

        public Int32 Size()
        {
            return _nextFree;
        }

        public void DecreaseItem(Node item)
        {
            // Only moves the item up, so it keeps the heap ordered only after Distance was
            // lowered, never raised.
            Bubble(item.Index);
        }

        public Boolean IsGreaterThan(Node value, Node other)
        {
            return value.Distance > other.Distance;
        }

        public Boolean IsLessThan(Node value, Node other)
        {
            return value.Distance < other.Distance;
        }

        public void LogHeap()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int i = 0; i < _nextFree; i++)
            {
                sb.Append(_items[i].Distance);
                sb.Append(" ");
            }

            Logger.GetLogger().Log("{0}", sb);
        }

        #region HelperFunctions

        private void Swap(int i, int j)
        {
            Node temp = _items[i];
            _items[i] = _items[j];
            _items[j] = temp;
            _items[i].Index = i;
            _items[j].Index = j;
        }

        private void Trickle(int i)
        {
            // Stops at a leaf: when i is the last item or its left child lies past the end.
            if (i >= _nextFree - 1)
            {
                return;
            }
            if (LeftChild(i) > _nextFree - 1)
            {
                return;
            }
            int shifter;
            if (RightChild(i) > _nextFree - 1)
            {
                shifter = LeftChild(i);
            }
            else
            {
                // Takes the smaller child, with ties going to the right child; the swap below
                // needs a strictly smaller child, so equal distances are left in place.
                shifter = (IsLessThan(_items[LeftChild(i)], _items[RightChild(i)]) ? LeftChild(i) : RightChild(i));
            }
            if (IsLessThan(_items[shifter], _items[i]))
            {
                Swap(shifter, i);
                Trickle(shifter);
            }
        }

        private void Bubble(int i)
        {
            if (i == 0)
            {
                return;
            }
            if (IsLessThan(_items[i], _items[Parent(i)]))
            {
                Swap(i, Parent(i));
                Bubble(Parent(i));
            }
        }



        private static int Parent(int i)
        {
            // Children 1 and 2 give parent 0, and 5 and 6 give 2; Bubble stops at index 0 before
            // Parent would return -1.
            return (int)Math.Floor(((double)i - 1) / 2);
        }

        private static int LeftChild(int i)
        {
            return 2 * i + 1;
        }

        private static int RightChild(int i)
        {
            return 2 * i + 2;
        }

        #endregion
    }
}
