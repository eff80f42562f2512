/*
 * Builds exception messages from a whole chain of inner exceptions, and can throw a new exception
 * carrying that combined text.
 */
using System;
using System.Reflection;

namespace EPIUtils
{
    internal static class ErrorUtils
    {
        public static void ThrowWrapMessage(string stMessage, Exception exInner)
        {
            // The caller's message comes first and the inner chain follows after a blank line; an
            // empty caller message uses the chain alone. Always throws.
            string stMessageInner = GetAllMessages(exInner);

            if (string.IsNullOrEmpty(stMessage))
            {
                stMessage = stMessageInner;
            }
            else if (!string.IsNullOrEmpty(stMessageInner))
            {
                stMessage = stMessage + "\n\n" + stMessageInner;
            }

            throw new Exception(stMessage, exInner);
        }

        public static string GetAllMessages(Exception ex)
        {
            string stMessageList = null;
            Exception exCurrent = ex;

            while (exCurrent != null)
            {
                // TargetInvocationException messages are skipped, since reflection wraps the real
                // error in them; empty messages are skipped too. The result is null when nothing
                // remains.
                if (!(exCurrent is TargetInvocationException) &&
                    !string.IsNullOrEmpty(exCurrent.Message))
                {
                    if (stMessageList == null)
                    {
                        stMessageList = exCurrent.Message;
                    }
                    else
                    {
                        stMessageList = stMessageList + "\n\n" + exCurrent.Message;
                    }
                }

                exCurrent = exCurrent.InnerException;
            }

            return stMessageList;
        }
    }
}
