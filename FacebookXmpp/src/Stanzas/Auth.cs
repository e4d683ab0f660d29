/*
 * Handles the SASL part of login. StreamFeatures reads the server's feature list and installs the
 * matching handler for each feature. AuthXFacebookPlaform sends the auth request and hands over to
 * Challenge. SuccessFailure records the outcome and re-adds StreamStream so the stream restarts.
 */
using System.Linq;
using FacebookXmpp.Parse;


namespace FacebookXmpp.Stanzas
{
    internal class SuccessFailure : Stanza
    {
        public override string MessageToService()
        {
            return string.Empty;
        }

        public override void ProcessResponse(MessageData recieved)
        {
            if (recieved.Name == "success" || recieved.Name == "failure")
                Stream.AddHandler(new StreamStream());

            // Any reply other than success, including names other than failure, is logged as a
            // failed login.
            if (recieved.Name == "success")
            {
                Stream.Dashboard.IsAuthenticated = true;
                Stream.Dashboard.WorkerState("Authenticated");
            }
            else
            {
                Stream.Dashboard.Errors.Add("Failed to authenticate");
            }

            Stream.RemoveHandler(this);
        }
    }

    internal class StreamFeatures : Stanza
    {
        internal override StanzaListenCriteria ListenFor
        {
            get { return new StanzaListenCriteria("stream:features"); }
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // Removed first so the handlers added below take over from it.
            Stream.RemoveHandler(this);
            foreach (var feature in recieved.GetChildren())
            {
                switch (feature.Name)
                {
                    case "starttls":
                        Stream.AddHandler(new StartTls());
                        // Returns at once: TLS starts before anything else, and the rest of this
                        // feature list is not acted on.
                        return;
                    case "mechanisms":
                        if (feature.GetChildren().Any(md => md.Value.ToString() == "X-FACEBOOK-PLATFORM"))
                            Stream.AddHandler(new AuthXFacebookPlaform());
                        break;
                    case "bind":
                        Stream.AddHandler(new Bind());
                        break;
                    case "session":
                        Stream.AddHandler(new Session());
                        break;
                }
            }
        }
    }

    internal class AuthXFacebookPlaform : Stanza
    {
        public override string MessageToService()
        {
            // challenge added so the challenge can be processed
            Stream.AddHandler(new Challenge());
            // Removed as soon as the request is built, so the request is sent only once.
            Stream.RemoveHandler(this);

            return "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='X-FACEBOOK-PLATFORM'/>";        
        }

        public override void ProcessResponse(MessageData recieved)
        {
            // not expected
        }
    }
}
