/*
 * XmlStartElement runs at the start of each element. It hands processing instructions and close
 * tags to their own states; otherwise it reads the tag name and passes on to attribute or content
 * parsing.
 */
using System;
using System.Linq;


namespace FacebookXmpp.Parse
{
    internal class XmlStartElement : XmlParseState
    {
        public XmlStartElement(DocumentBuilder sequenceBuilder) : base(sequenceBuilder)
        {
        }

        public XmlStartElement(XmlParseState from) : base(from)
        {
        }

        public override XmlParseState Parse(StringParser parser)
        {
            parser.SkipWhiteSpace();

            if (parser.PauseIfNearEnd(2))
                return this;

            if (parser.IsNext("<?"))
                return new XmlProcessingElement(this);

            if (parser.IsNext("</"))
                return new XmlCloseElement(this);

            if (!parser.IsNext("<"))
                throw new Exception("Invalid character " + parser.PeekChar() + " at start of Xmpp XmlStream");

            parser.Consume("<");
            // The name ends at whichever of space or '>' comes first. "<message to='a'>" gives
            // "message" and goes on to attributes, while "<body>" gives "body" and goes straight
            // to content.
            char? notNameChar = parser.NextCharOf(' ', '>');

            if (!notNameChar.HasValue)
                return this;

            _builder.Current.Name = parser.ConsumeTo(notNameChar.Value, false);
            parser.Consume(notNameChar.Value.ToString());

            if (notNameChar.Value == '>')
                return new XmlElementInner(this);

            return new XmlElementDefinition(this);
        }
    }
}
