/*
 * Tests the FacebookXmpp chat library against two chat_server.py processes shared through the
 * "chat" collection. One server speaks plain XMPP and the other starts TLS with the
 * chat.facebook.com certificate, and both accept only good-token. The library is pointed at a
 * server through the SYVENIX_CHAT_HOST and SYVENIX_CHAT_PORT environment variables, so tests set
 * these before creating a Dashboard or a Connection. Other tests skip the server: they use a bare
 * TcpListener as the peer, or feed text straight into the XML parser.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FacebookXmpp;
using FacebookXmpp.Parse;
using FacebookXmpp.Stanzas;
using Xunit;

namespace SyveNix.Tests
{
    /// <summary>
    /// xUnit creates one instance for the whole collection and disposes it, stopping both
    /// processes, after the collection's last test.
    /// </summary>
    public class ChatServers : IDisposable
    {
        public readonly Server Plain = StandIns.Start("chat_server.py", "--token good-token");
        public readonly Server Tls;

        public ChatServers()
        {
            string c = StandIns.Certs;
            Tls = StandIns.Start("chat_server.py", "--token good-token --tls " +
                Path.Combine(c, "chat.facebook.com.pem") + " " + Path.Combine(c, "chat.facebook.com.key"));
        }

        public void Dispose() { Plain.Dispose(); Tls.Dispose(); }
    }

    [CollectionDefinition("chat")]
    public class ChatCollection : ICollectionFixture<ChatServers> { }

    /// <summary>The chat library's jobs through Dashboard against stubs/chat_server.py.</summary>
    [Collection("chat")]
    public class ChatTests
    {
        private readonly ChatServers _servers;
        public ChatTests(ChatServers servers) { _servers = servers; }

        private static void PointAt(int port)
        {
            // These are process-wide settings, so they apply to every Dashboard or Connection
            // created afterwards. That is why each test that connects calls PointAt first.
            Environment.SetEnvironmentVariable("SYVENIX_CHAT_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("SYVENIX_CHAT_PORT", port.ToString());
        }

        private Dashboard SignedIn()
        {
            PointAt(_servers.Plain.Port);
            // Here the token is given as "access_token=good-token", while other tests pass the
            // bare "good-token"; both sign in.
            var d = new Dashboard("my-api-key", "access_token=good-token");
            d.Authenticate();
            Assert.True(d.IsAuthenticated);
            return d;
        }

        [Fact]
        public void SignInOverStartTlsChecksTheCertificate()
        {
            PointAt(_servers.Tls.Port);
            using (var d = new Dashboard("my-api-key", "good-token"))
            {
                d.Authenticate();
                Assert.True(d.IsAuthenticated);
                // Me.Id is the address the server assigns, and the debug log must show that the
                // connection switched to TLS.
                Assert.Equal("-100@chat.facebook.com/Test", d.Me.Id);
                Assert.Contains("** Started TLS **", d.Debug.ToString());
            }
        }

        [Fact]
        public void WrongTokenIsNotAuthenticated()
        {
            PointAt(_servers.Plain.Port);
            using (var d = new Dashboard("my-api-key", "bad-token"))
            {
                // The timeout is cut to 1000 ms so the failed sign-in ends quickly. The failure is
                // reported through IsAuthenticated and Errors, not by an exception.
                d.TimeoutMilliseconds = 1000;
                d.Authenticate();
                Assert.False(d.IsAuthenticated);
                Assert.Contains("Failed to authenticate", d.Errors);
            }
        }

        [Fact]
        public void FriendsGroupsAndPresence()
        {
            using (var d = SignedIn())
            {
                // UpdateFriends fills Friends and Groups from the roster and each friend's State
                // from presence, with one friend in each of the three states.
                d.UpdateFriends();
                Assert.Equal(new[] { "Alice A", "Bob B", "Carol C" }, d.Friends.Select(f => f.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Friends", "Work" }, d.Groups.OrderBy(g => g));
                Assert.Equal(Status.Available, d.Friends.Single(f => f.Name == "Alice A").State);
                Assert.Equal(Status.Away, d.Friends.Single(f => f.Name == "Bob B").State);
                Assert.Equal(Status.Offline, d.Friends.Single(f => f.Name == "Carol C").State);
            }
        }

        [Fact]
        public void SendMessageIsEscapedAndTheReplyDecoded()
        {
            using (var d = SignedIn())
            {
                var alice = d.Friends.Single(f => f.Name == "Alice A");
                // The body goes out with <, > and & escaped, and the server's echo comes back
                // decoded. MessagesWhere keeps only the messages that came from Alice.
                alice.SendMessage("hi <Alice> & co");
                Assert.True(_servers.Plain.Received("<body>hi &lt;Alice&gt; &amp; co</body>"));
                var replies = alice.MessagesWhere(r => r.From == alice);
                Assert.Equal("echo: hi <Alice> & co", replies.Single().Message);
            }
        }

        [Fact]
        public void SendMessageBeforeSignInSignsInFirst()
        {
            PointAt(_servers.Plain.Port);
            using (var d = new Dashboard("my-api-key", "good-token"))
            {
                // Sending before Authenticate makes the Dashboard sign in first. The Person is
                // built from an id alone.
                d.SendMessage(new Person(d) { Id = "-102@chat.facebook.com" }, "first words");
                Assert.True(d.IsAuthenticated);
                Assert.True(_servers.Plain.Received("<body>first words</body>"));
            }
        }

        [Fact]
        public void SendStatus()
        {
            using (var d = SignedIn())
            {
                d.SendStatus(Status.Offline);
                Assert.True(_servers.Plain.Received("<status>Offline</status>"));
            }
        }

        [Fact]
        public void RosterWithOneFriendPresenceAndDisposeClosesTheSocket()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A bare listener takes the server's place. AcceptSocket blocks until StanzaStream's
            // constructor has connected, which leaves the test holding the other end of the socket
            // while it feeds handlers by hand.
            PointAt(((IPEndPoint)listener.LocalEndpoint).Port);
            var d = new Dashboard("k", "t");
            var stream = new StanzaStream(d);
            Socket peer = listener.AcceptSocket();

            var roster = new Roster();
            stream.AddHandler(roster);
            var xml = new XmlStream();
            xml.Add("<iq type=\"result\"><query xmlns=\"jabber:iq:roster\"><item jid=\"-101@x\" name=\"Alice\"><group>G</group></item></query></iq>");
            // The roster reply is parsed into one element and given straight to the handler, and
            // its single item becomes Alice in group G.
            roster.ProcessResponse(xml.Sequence.ConsumeClosedElement());
            Assert.Equal("Alice", d.Friends.Single().Name);
            Assert.Equal(new[] { "G" }, d.Groups);

            var presence = new Presence(null);
            stream.AddHandler(presence);
            // Both presence stanzas are queued at once and consumed one at a time: a plain
            // presence gives Available, and type="unavailable" gives Offline and removes Alice
            // from Online.
            xml.Add("<presence from=\"-101@x\"/><presence from=\"-101@x\" type=\"unavailable\"/>");
            presence.ProcessResponse(xml.Sequence.ConsumeClosedElement());
            Assert.Equal(Status.Available, d.Friends.Single().State);
            presence.ProcessResponse(xml.Sequence.ConsumeClosedElement());
            Assert.Equal(Status.Offline, d.Friends.Single().State);
            Assert.Empty(d.Online);

            // Receive returning 0 shows that the peer saw an orderly close after Dispose. The 2000
            // ms timeout makes Receive throw instead of hanging if the socket stays open.
            stream.Dispose();
            peer.ReceiveTimeout = 2000;
            Assert.Equal(0, peer.Receive(new byte[16]));
            listener.Stop();
        }

        [Fact]
        public void ParserTakesAStanzaSplitIntoChunks()
        {
            var xml = new XmlStream();
            string text = "<message from=\"a&amp;b\" type=\"chat\"><body>1 &lt; 2</body></message>";
            // The text is fed one character at a time, so every tag, entity and attribute is split
            // across calls. Entities must still be decoded in both the attribute and the body.
            foreach (char c in text)
                xml.Add(c.ToString());
            MessageData m = xml.Sequence.ConsumeClosedElement();
            Assert.Equal("message", m.Name);
            Assert.Equal("a&b", m.Attributes["from"]);
            Assert.Equal("1 < 2", ((MessageData)m.Path("body")).Value);

            // The XML declaration is split across two Add calls and must be skipped. The
            // whitespace between the items must not count, so exactly 2 children remain.
            xml.Add("<?xml version='1.0'");
            xml.Add("?><query>\n <item a=\"1\"/>\n <item a=\"2\"/>\n</query>");
            Assert.Equal(2, xml.Sequence.ConsumeClosedElement().GetChildren().Count());

            var parser = new StringParser();
            parser.Add("ab");
            // After "ab" is added nothing has been consumed, so the next character is 'a' and
            // IsNext('b') is false.
            Assert.False(parser.IsNext('b'));
        }

        [Fact]
        public void Utf8CharactersSplitAcrossReads()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            PointAt(((IPEndPoint)listener.LocalEndpoint).Port);
            using (var connection = new Connection())
            using (Socket peer = listener.AcceptSocket())
            {
                // "ä" is 2 UTF-8 bytes, "€" 3 and "😀" 4, 9 in all. The (offset, size) parts send
                // byte 0, then bytes 1–3 (the end of ä and two bytes of €), then bytes 4–8. Each
                // read therefore ends inside a character, and the partial bytes must be held over
                // for the next read.
                byte[] bytes = Encoding.UTF8.GetBytes("ä€😀");
                var received = new StringBuilder();
                foreach (var part in new[] { new[] { 0, 1 }, new[] { 1, 3 }, new[] { 4, 5 } })
                {
                    peer.Send(bytes, part[0], part[1], SocketFlags.None);
                    // The pause lets each part arrive as its own read before Recieve is called.
                    Thread.Sleep(200);
                    received.Append(connection.Recieve());
                }
                Assert.Equal("ä€😀", received.ToString());
            }
            listener.Stop();
        }

        [Fact]
        public void CertificateMustChainToATrustedCaAndNameTheHost()
        {
            string c = StandIns.Certs;
            var validator = new CertificateValidator();
            Assert.True(validator.IsValid(new[] { Load(Path.Combine(c, "chat.facebook.com.pem")) }));
            // The chat.facebook.com certificate passes, while a certificate that names another
            // host must be rejected.
            Assert.False(validator.IsValid(new[] { Load(Path.Combine(c, "wrong.example.com.pem")) }));
        }

        private static Org.BouncyCastle.Asn1.X509.X509CertificateStructure Load(string pem)
        {
            // Reads the PEM file and converts it, by re-encoding, to the ASN.1 structure that
            // IsValid takes.
            var cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(File.ReadAllBytes(pem));
            return Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(cert.GetEncoded());
        }
    }
}
