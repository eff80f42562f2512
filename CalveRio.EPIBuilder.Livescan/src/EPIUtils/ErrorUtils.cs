/*
 * Joins the messages of an exception and all its inner exceptions into one text, and throws a new
 * exception that carries that text plus caller-supplied text, keeping the original as its inner
 * exception.
 */
using System;
using System.Reflection;

// This file contains helper methods that bubble up the content of inner
// exceptions to outer exceptions.

namespace EPIUtils
{
    internal static class ErrorUtils
    {
        public static void ThrowWrapMessage(string stMessage, Exception exInner)
        {
            string stAll = GetAllMessages(exInner);
            // An empty caller message is replaced by the joined text, so the result never starts
            // with a blank separator.
            if (String.IsNullOrEmpty(stMessage))
            {
                stMessage = stAll;
            }
            else if (!String.IsNullOrEmpty(stAll))
            {
                stMessage += "\n\n" + stAll;
            }

            throw new Exception(stMessage, exInner);
        }

        public static string GetAllMessages(Exception ex)
        {
            string st = null;
            // Walks the InnerException chain, skipping TargetInvocationException links and empty
            // messages; an outer "A" with an inner "B" gives "A\n\nB", and null if nothing is
            // kept.
            for (Exception ex1 = ex; ex1 != null; ex1 = ex1.InnerException)
            {
                if (ex1 is TargetInvocationException)
                    continue;
                if (String.IsNullOrEmpty(ex1.Message))
                    continue;

                if (st == null)
                {
                    st = ex1.Message;
                }
                else
                {
                    st += "\n\n" + ex1.Message;
                }
            }

            return st;
        }
    }
}
