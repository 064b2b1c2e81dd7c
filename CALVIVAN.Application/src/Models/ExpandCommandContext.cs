/*
 * Pairs a directory item and its tree node with a callback; RaiseCompleted passes this context to
 * the callback when one is set.
 */
using System;

namespace CALVIVAN.Application.Models
{
    public class ExpandCommandContext
    {
        public object DirectoryItem { get; set; }
        public Action<ExpandCommandContext> Completed { get; set; }
        public object TreeItem { get; set; }

        public void RaiseCompleted()
        {
            if(Completed != null)
            {
                Completed(this);
            }
        }
    }
}
