namespace FacebookXmpp.Parse
{
    // <?xml version='1.0' encoding='UTF-8' ?>
    internal class XmlProcessingElement : XmlParseState
    {
        public XmlProcessingElement(XmlParseState xmlStartElement)
            : base(xmlStartElement)
        {
        }

        public override XmlParseState Parse(StringParser parser)
        {
            // Waits for at least five characters so that "<?" and the close marker are not judged
            // on a partial read.
            if (parser.PauseIfNearEnd(5))
                return this;

            parser.Consume("<?");
            // A processing instruction with no "?>" in the buffer yet waits for more input.
            if (parser.Find("?>") == -1)
            {
                parser.Pause();
                return this;
            }

            parser.ConsumeTo(parser.Find("?>"));
            parser.Consume("?>");

            return new XmlStartElement(this);
        }
    }
}
