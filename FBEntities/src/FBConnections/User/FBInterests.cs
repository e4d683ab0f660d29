/*
 * Connections for a person's interest edges (activities, interests, music, books, movies,
 * television and likes), all holding FBInterest lists. The classes differ only in the type segment
 * their constructors set. All except FBLikes override ToString to join the entry names with commas
 * for display.
 */
using System;
using System.Collections.Generic;
using FBEntities.FBObjects.User;

namespace FBEntities.FBConnections.User
{
    public class FBActivities : FBConnection
    {
        public FBActivities()
        {
            // The type value is the path segment that FBConnection.Parse(senderId) appends after
            // the id, here /activities.
            type = "activities";
            data = new List<FBInterest>();
        }

        public override string ToString()
        {
            // Joins the names with ", " between them: names A, B and C give "A, B, C", and an
            // empty list gives an empty string.
            var res = "";
            // The branch depends on whether res is empty, not on the position in the list, so an
            // empty or null first name adds no leading separator: names "" and "B" give "B".
            foreach (FBInterest i in data)
                if (String.IsNullOrEmpty(res))
                    res = i.name;
                else
                    res += ", " + i.name;
            return res;
        }

        public List<FBInterest> data;
    }

    public class FBInterests : FBConnection
    {
        public FBInterests()
        {
            type = "interests";
            data = new List<FBInterest>();
        }

        public override string ToString()
        {
            // Same joining rule as FBActivities.ToString.
            var res = "";
            foreach (FBInterest i in data)
                if (String.IsNullOrEmpty(res))
                    res = i.name;
                else
                    res += ", " + i.name;
            return res;
        }

        public List<FBInterest> data;
    }

    public class FBMusic : FBConnection
    {
        public FBMusic()
        {
            type = "music";
            data = new List<FBInterest>();
        }

        public override string ToString()
        {
            // Same joining rule as FBActivities.ToString.
            var res = "";
            foreach (FBInterest i in data)
                if (String.IsNullOrEmpty(res))
                    res = i.name;
                else
                    res += ", " + i.name;
            return res;
        }

        public List<FBInterest> data;
    }

    public class FBBooks : FBConnection
    {
        public FBBooks()
        {
            type = "books";
            data = new List<FBInterest>();
        }

        public override string ToString()
        {
            // Same joining rule as FBActivities.ToString.
            var res = "";
            foreach (FBInterest i in data)
                if (String.IsNullOrEmpty(res))
                    res = i.name;
                else
                    res += ", " + i.name;
            return res;
        }

        public List<FBInterest> data;
    }

    public class FBMovies : FBConnection
    {
        public FBMovies()
        {
            type = "movies";
            data = new List<FBInterest>();
        }

        public override string ToString()
        {
            // Same joining rule as FBActivities.ToString.
            var res = "";
            foreach (FBInterest i in data)
                if (String.IsNullOrEmpty(res))
                    res = i.name;
                else
                    res += ", " + i.name;
            return res;
        }

        public List<FBInterest> data;
    }

    public class FBTelevision : FBConnection
    {
        public FBTelevision()
        {
            type = "television";
            data = new List<FBInterest>();
        }

        public override string ToString()
        {
            // Same joining rule as FBActivities.ToString.
            var res = "";
            foreach (FBInterest i in data)
                if (String.IsNullOrEmpty(res))
                    res = i.name;
                else
                    res += ", " + i.name;
            return res;
        }

        public List<FBInterest> data;
    }

    /// <summary>
    /// FBLikes has no ToString override, so it prints the default type name rather than a list of
    /// names.
    /// </summary>
    public class FBLikes : FBConnection
    {
        public FBLikes()
        {
            type = "likes";
            data = new List<FBInterest>();
        }

        public List<FBInterest> data;
    }
}
