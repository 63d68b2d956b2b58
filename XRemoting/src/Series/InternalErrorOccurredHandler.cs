/*
 * Callback type that takes the sending Serie and an Exception describing the error.
 */
using System;
using XRemoting.Series;
using XRemoting;

namespace XRemoting.Series
{
    public delegate void InternalErrorOccurredHandler(Serie sender, Exception exception);
}
