namespace FBEntities.FBObjects.User
{
    /// <summary>
    /// An interest-style entry (activity, book, film, music, ...) of a person.
    /// </summary>
    public class FBInterest : FBObject
    {
    }

    public class FBCheckin : FBObject
    {
    }

    /// <summary>
    /// A place where a person worked.
    /// </summary>
    public class FBWork : FBObject
    {
    }
}
