/*
 * Two connection states, Connesso and Disconnesso, passed to LostConnectionHandler callbacks.
 */
namespace XRemoting
{
    public enum PushConnectionStatus
    {
        Connesso,
        Disconnesso
    }
}
