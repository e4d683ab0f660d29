namespace FacebookXmpp.Parse
{
    internal class XmlElementInner : XmlParseState
    {
        public XmlElementInner(XmlParseState from) : base(from)
        {
        }

        public override XmlParseState Parse(StringParser parser)
        {
            // Two characters let "</" be told apart from "<" that opens a child.
            if (parser.PauseIfNearEnd(2))
                return this;

            if (parser.IsNext("</"))
                return new XmlCloseElement(this);

            if (parser.IsNext("<"))
            {
                _builder.StartElement();
                return new XmlStartElement(this);
            }

            // Text content is taken only when the next '<' is present, so partial text stays in
            // the buffer.
            int nextElementIndex = parser.Find("<");
            if (nextElementIndex == -1)
            {
                parser.Pause();
                return this;
            }

            // Entities such as &lt; are decoded, since sent text is escaped the same way. Text
            // between children, such as indentation, does not replace the children already read.
            string text = System.Net.WebUtility.HtmlDecode(parser.ConsumeTo(nextElementIndex));
            if (!_builder.Current.HasChildren)
                _builder.Current.Value = text;

            return this;
        }
    }
}
