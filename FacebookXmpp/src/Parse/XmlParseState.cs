/*
 * Parsing is a state machine. Each state reads what it can from the shared StringParser and
 * returns the state that should handle the next input. Every state created from another shares the
 * same DocumentBuilder. XmlElementDefinition reads a start tag's attributes after its name.
 */
using System;
using System.Security.Cryptography;

using System.Linq;


namespace FacebookXmpp.Parse
{
    internal abstract class XmlParseState
    {
        public DocumentBuilder _builder;

        public abstract XmlParseState Parse(StringParser parser);

        protected XmlParseState(DocumentBuilder sequenceBuilder)
        {
            _builder = sequenceBuilder;
        }

        protected XmlParseState(XmlParseState from)
        {
            _builder = from._builder;
        }
    }

    internal class XmlElementDefinition : XmlParseState
    {
        public XmlElementDefinition(XmlParseState from) : base(from)
        {
        }

        public override XmlParseState Parse(StringParser parser)
        {
            parser.SkipWhiteSpace();

            // Returning the same state lets the next batch of text resume exactly here.
            if (parser.PauseIfNearEnd(1))
                return this;

            if (parser.IsNext("/>"))
                return new XmlCloseElement(this);

            if (parser.IsNext(">"))
            {
                parser.Consume(">");
                return new XmlElementInner(this);
            }

            // No '=' in the buffer means the attribute name is not complete yet, so parsing waits
            // for more text.
            if (!parser.Contains('='))
            {
                parser.Pause();
                return this;
            }

            string key = parser.ConsumeTo('=', true);
            parser.Consume("=");

            parser.SkipWhiteSpace();

            return new XmlAttributeValue(this, key);
        }
    }
}
