/*
 * Doubly linked list item holding a kind code, an index and a numeric value.
 */
using System;

namespace PCSWMM
{
    class ListNode
    {




        public ListNode()
        {

        }




        internal int Kind;

        internal int Index;

        internal double Value;

        internal ListNode Previous;

        internal ListNode Next;
    }
}
