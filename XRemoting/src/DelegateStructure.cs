/*
 * Declares a void callback type that receives a PushConnectionStatus value.
 */
using XRemoting.Data;
using XRemoting.Series;
using XRemoting.Flow;

namespace XRemoting
{
    public delegate void LostConnectionHandler(PushConnectionStatus status);
}
