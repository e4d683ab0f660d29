/*
 * Represents one node of a parsed message tree: a name, a string attribute map, and a Value that
 * ToString and Path treat as a string, a single child node or a list of child nodes. The node
 * starts empty, and setting Name or Value or adding an attribute clears that state. HasChildren
 * and GetChildren treat one child and a list of children alike. Path walks down the tree by
 * slash-separated, case-insensitive names, and ToString renders the tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FacebookXmpp.Parse
{
    public class MessageData
    {
        private string _name;

        public string Name 
        {
            get { return _name; }
            internal set {
                _name = value;
                // Any assignment, even of null, clears the empty state, and nothing in this class
                // sets it back.
                _isEmpty = false;
            }
        }

        private object _value;

        public object Value 
        {
            get { return _value; }
            internal set {
                _value = value;
                _isEmpty = false;
            }
        }

        private bool _isOpen;

        public bool IsOpen 
        {
            get { return _isOpen; }
            set { _isOpen = value; }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
        }

        private Dictionary<string, string> _atts;

        public Dictionary<string, string> Attributes 
        {
            get { return _atts; }
            private set { _atts = value; }
        }

        public void AddAttribute(String name, String value)
        {
            // Dictionary.Add throws on a duplicate name, so the empty state is only cleared after
            // a successful add.
            Attributes.Add(name, value);

            _isEmpty = false;
        }

        private bool _isEmpty = true;

        public MessageData()
        {
            Attributes = new Dictionary<string, string>();
        }

        public bool HasChildren
        {
            get
            {
                if (Value == null)
                    return false;

                // IsAssignableFrom also accepts subclasses of either type, unlike the exact type
                // checks in ToString.
                return typeof(List<MessageData>).IsAssignableFrom(Value.GetType()) ||
                    typeof(MessageData).IsAssignableFrom(Value.GetType());
            }
        }

        /// <summary>
        /// A convience methods that allows iterating over the children of the message, regardless of whether there is 1 or more than one child.
        /// </summary>
        public IEnumerable<MessageData> GetChildren()
        {
            if (Value == null)
                yield break;

            if (typeof(List<MessageData>).IsAssignableFrom(Value.GetType()))
            {
                foreach (var child in ((List<MessageData>)Value))
                {
                    yield return child;
                }
            }

            // A type cannot derive from both List and MessageData, so at most one of these
            // branches yields.
            if (typeof(MessageData).IsAssignableFrom(Value.GetType()))
            {
                yield return (MessageData)Value;
            }
        }

        public override string ToString()
        {
            string val;

            if (Value == null)
            {
                val = "<null>";
            }
            else if(Value.GetType() == typeof(String))
            {
                val = "\"" + Value + "\"";
            }
            else if(Value.GetType() == typeof(MessageData))
            {
                val = "{" + Value + "}";
            }
            else if (Value.GetType() == typeof(List<MessageData>))
            {
                // Each child is followed by a space, so two children give [{a : "x"} {b : <null>}
                // ], with a space before the closing bracket.
                val = "[";

                foreach (var childmd in ((List<MessageData>)Value))
                {
                    val += childmd + " ";
                }

                val += "]";
            }
            else
            {
                val = "???";
            }

            return "{" + Name + " : " + val + "}";
        }

        /// <summary>
        /// Resolves the path against this node's children, so this node's own name is not part of
        /// it; returns null for no children or no match, this for an empty path, and otherwise one
        /// node or a list.
        /// </summary>
        public object Path(string path)
        {
            if (Value == null)
                return null;

            if (!typeof(MessageData).IsAssignableFrom(Value.GetType()) &&
                !typeof(List<MessageData>).IsAssignableFrom(Value.GetType()))
                return null;

            if (String.IsNullOrEmpty(path))
                return this;

            string part;

            if(path.IndexOf("/") == -1)
            {
                part = path;
                path = null;
            }
            else
            {
                part = path.Substring(0, path.IndexOf("/"));
                // For example, "a/b/c" gives part "a" and remaining "b/c"; "a/" leaves an empty
                // remainder, which returns the match itself.
                path = path.Substring(path.IndexOf("/") + 1);
            }

            if (typeof(MessageData).IsAssignableFrom(Value.GetType()))
            {
                // A single child has to match the current segment case-insensitively, otherwise
                // the lookup ends with null.
                if(String.Compare(((MessageData)Value).Name, part, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (String.IsNullOrEmpty(path))
                        return (MessageData)Value;
                    else
                        return ((MessageData)Value).Path(path);
                }
                else
                {
                    return null;
                }
            }

            //List.

            var subs = ((List<MessageData>)Value).Where(x => String.Compare(x.Name, part, StringComparison.OrdinalIgnoreCase) == 0);

            if (subs.Count() == 0)
                return null;

            if (subs.Count() == 1)
            {
                if (String.IsNullOrEmpty(path))
                    return subs.First();
                else
                    return subs.First().Path(path);
            }

            // With several siblings of the same name, the list of matches is returned and the
            // remaining segments are not followed.
            return subs.ToList();
        }
    }
}
