/*
 * Parse state for the end of an element, taking either a self-closing /> or a </name> tag, and
 * pausing in place when too little input has arrived. After the builder closes the element,
 * parsing continues inside the parent if one is still open, otherwise at a new top-level element.
 */
namespace FacebookXmpp.Parse
{
    internal class XmlCloseElement : XmlParseState
    {
        public XmlCloseElement(XmlParseState xmlElement)
            : base(xmlElement)
        {
        }

        public override XmlParseState Parse(StringParser parser)
        {
            if (parser.PauseIfNearEnd(2))
                return this;

            // <x/>
            if (parser.IsNext("/>"))
            {
                parser.Consume("/>");
            }
            //</x>
            else
            {
                parser.Consume("</");
                int closeFind = parser.Find(">");
                if (closeFind == -1)
                {
                    parser.Pause();
                    return this;
                }

                parser.ConsumeTo(closeFind + 1);
            }

            _builder.CloseElement();
            if (_builder.HasOpenElement)
                return new XmlElementInner(this);
            else
                return new XmlStartElement(this);
        }
    }
}
