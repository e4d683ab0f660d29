/*
 * Parses one attribute value inside an element tag as a parse state. It reads a double-quoted or
 * space-terminated value, stores it on the current element, and hands control back to the
 * element-definition state.
 */
namespace FacebookXmpp.Parse
{
    internal class XmlAttributeValue : XmlParseState
    {
        private string _key;

        public XmlAttributeValue(XmlParseState from, string key)
            : base(from)
        {
            _key = key;
        }

        public override XmlParseState Parse(StringParser parser)
        {
            if (parser.PauseIfNearEnd(2)) return this;

            string value;

            if (parser.IsNext("\""))
            {
                parser.Consume("\"");
                if (parser.Find("\"") == -1)
                {
                    parser.Pause();
                    return this;
                }

                value = parser.ConsumeTo('\"', false);
                parser.Consume("\"");
            }
            else
            {
                value = parser.ConsumeTo(' ', true);
                if (parser.IsPaused) return this;
            }

            // HTML entities are decoded first, so a value of a&amp;b is stored as a&b.
            _builder.Current.AddAttribute(_key, System.Net.WebUtility.HtmlDecode(value));
            return new XmlElementDefinition(this);
        }
    }
}
