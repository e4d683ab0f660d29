/*
 * Three graded levels, None through High, valued 0 to 2.
 */
namespace FacebookXmpp.Stanzas
{
    internal enum Expectation
    {
        None = 0, Low = 1, High = 2
    }
}
