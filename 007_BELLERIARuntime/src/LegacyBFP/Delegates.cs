/*
 * Callback signatures for reporting an exception, a plain notification and progress as an integer
 * percentage.
 */
using System;

namespace BELLERIA.Runtime.LegacyBFP 
{
    public delegate void ErrorHandler(Exception e);
    public delegate void NotifyHandler();
    public delegate void ProgressChangeHandler(int iPercentage);
}
