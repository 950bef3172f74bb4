/*
 * Builds a plain-text troubleshooting report by appending to one public string, which callers read
 * whole when saving it. Every entry goes through the single-argument LogError, which puts a row of
 * asterisks before the message and a blank line after it. The other overloads only format registry
 * or exception details into that message first. CreateHeader opens a section for one checked
 * application and FinalizeReport appends the closing summary, so the order of calls decides the
 * report's layout.
 */
using System;

namespace Troubleshooter
{
    public class ErrorLog
    {
        /// <summary>
        /// Starts empty and only grows; nothing in this class clears or trims it, so one instance
        /// holds one whole run.
        /// </summary>
        public String strErrors; //String with errors log

        public ErrorLog()
        {
            strErrors = "";
        }
        //Log error
        public void LogError(String Error)
        {
            // The separator has no leading line break; it relies on the previous entry or header
            // having ended with one.
            strErrors += "*******************************************************************************";
            strErrors += "\r\n" + Error + "\r\n\r\n";
        }
        //Log exception
        public void LogError(String Error, Exception ex)
        {
            // Exception.ToString adds the exception type, message and stack trace on the lines
            // after the caller's text.
            LogError(Error + "\r\n" + ex.ToString());
        }
        //Log registry key error
        public void LogRegistryKeyNotExist(String Key)
        {
            LogError("Registry key \"" + Key + "\" is not exist.");
        }
        //Log registry value error
        public void LogRegistryValueError(String Key, String value, String Error)
        {
            LogError("Registry value \"" + value + "\" for Key \"" + Key + "\"\r\n" + Error);
        }
        public void LogRegistryValueError(String Key, String value, String Error, String CurVal, String DefVal)
        {
            // Current and default values are shown side by side so a mismatch can be read from the
            // report alone.
            LogError("Registry value \"" + value + "\" for Key \"" + Key + "\"\r\n" + Error +
                "\r\n Current value: " + CurVal + " Default: " + DefVal);
        }
        public void LogRegistryValueError(String Key, String value, String Error, Exception ex)
        {
            LogError("Registry value \"" + value + "\" for Key \"" + Key + "\"\r\n" + Error + "\r\n" + ex.ToString());
        }
        //Create report header
        public void CreateHeader(String strHeader)
        {
            strErrors += "////////////////////////////////////////////////////";
            strErrors += "\r\n// " + strHeader + "\r\n";
            strErrors += "////////////////////////////////////////////////////";
            strErrors += "\r\n";
        }
        //Create report footer
        public void FinalizeReport(int nErrFound, int nErrFixed, bool bCritical)
        {
            // The footer ends without a trailing line break, so anything appended afterwards would
            // run onto the last border line.
            strErrors += "===============================================================================";
            strErrors += "\r\n= LORNENOR Troubleshooter checking complete:";
            strErrors += "\r\n=      Errors found: " + nErrFound.ToString();
            strErrors += "\r\n=      Errors fixed: " + nErrFixed.ToString();
            strErrors += "\r\n=      Critical errors: " + bCritical.ToString();
            strErrors += "\r\n===============================================================================";
        }
    }
}
