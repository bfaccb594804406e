/*
 * Writes the app's debug lines to the debugger's output.
 */
using System;

namespace DALTATO.Phone.Util
{
    public class UIHelper
    {
        public static void Debug(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }

        public static void Debug(Exception ex)
        {
            Debug(ex.Message + "\r\n" + ex.StackTrace);
        }
    }
}
