/*
 * Public presence states; Offline is the default value zero.
 */
namespace FacebookXmpp {
    public enum Status
    {
        Offline,
        Available,
        Away
    }
}
