#!/usr/bin/env python3
"""Stand-in for the Facebook chat (XMPP) server, for the chat library in FacebookXmpp.

Plain TCP on 127.0.0.1, optional STARTTLS (--tls CERT KEY). It speaks the part of XMPP the
library uses: stream and features in two stages, the X-FACEBOOK-PLATFORM challenge with a
checked response, bind, session, the roster, presences and chat messages. Each message sent to
a friend is answered by that friend. Every stanza it receives is printed as a line "IN <xml>".

    python3 stubs/chat_server.py --token TOKEN [--port 5222] [--tls cert.pem key.pem]

It prints "PORT <n>" once it listens. The library's parser needs "-quoted attributes, no
whitespace between elements, empty elements written as <x /> and one write per burst.
"""
import argparse, base64, re, socket, ssl, sys, threading, uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape, quoteattr

DOMAIN = "chat.facebook.com"
ME = "-100@" + DOMAIN
# jid: (name, groups, presence); presence None means offline.
FRIENDS = {
    "-101@" + DOMAIN: ("Alice A", ["Friends", "Work"], "<status>at work</status>"),
    "-102@" + DOMAIN: ("Bob B", ["Friends"], "<show>away</show>"),
    "-103@" + DOMAIN: ("Carol C", [], None),
}
TOKEN_RE = re.compile(r"<\?.*?\?>|<stream:stream[^>]*>|</stream:stream>|<([A-Za-z:]+)[^>]*?/>|<([A-Za-z:]+)[^>]*>.*?</\2>", re.S)


def log(text):
    print(text, flush=True)


class Session:
    def __init__(self, conn, args):
        self.conn, self.args = conn, args
        self.secure = args.tls is None
        self.authed = False
        self.nonce = uuid.uuid4().hex
        self.resource = "none"

    def send(self, text):
        self.conn.sendall(text.encode("utf-8"))

    def header(self, features):
        self.send('<?xml version="1.0"?><stream:stream xmlns="jabber:client" '
                  'xmlns:stream="http://etherx.jabber.org/streams" id="%s" from="%s" version="1.0">'
                  '<stream:features>%s</stream:features>' % (uuid.uuid4().hex[:8], DOMAIN, features))

    def run(self):
        buf = ""
        while True:
            data = self.conn.recv(65536)
            if not data:
                return
            buf += data.decode("utf-8")
            while True:
                m = TOKEN_RE.match(buf.lstrip())
                if not m:
                    break
                buf = buf.lstrip()[m.end():]
                if not self.handle(m.group(0)):
                    return

    def handle(self, text):
        log("IN " + text)
        if text.startswith("<?"):
            return True
        if text == "</stream:stream>":
            self.send("</stream:stream>")
            return False
        if text.startswith("<stream:stream"):
            if not self.secure:
                self.header('<starttls xmlns="urn:ietf:params:xml:ns:xmpp-tls" />')
            elif not self.authed:
                self.header('<mechanisms xmlns="urn:ietf:params:xml:ns:xmpp-sasl">'
                            '<mechanism>X-FACEBOOK-PLATFORM</mechanism></mechanisms>')
            else:
                self.header('<bind xmlns="urn:ietf:params:xml:ns:xmpp-bind" />'
                            '<session xmlns="urn:ietf:params:xml:ns:xmpp-session" />')
            return True
        el = ET.fromstring(text.replace("stream:", ""))
        name = el.tag.split("}")[-1]
        child = {c.tag.split("}")[-1]: c for c in el}
        if name == "starttls":
            self.send('<proceed xmlns="urn:ietf:params:xml:ns:xmpp-tls" />')
            ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
            ctx.load_cert_chain(*self.args.tls)
            self.conn = ctx.wrap_socket(self.conn, server_side=True)
            self.secure = True
        elif name == "auth" and el.get("mechanism") == "X-FACEBOOK-PLATFORM":
            challenge = "version=1&method=auth.xmpp_login&nonce=" + self.nonce
            self.send('<challenge xmlns="urn:ietf:params:xml:ns:xmpp-sasl">%s</challenge>'
                      % base64.b64encode(challenge.encode()).decode())
        elif name == "response":
            pairs = dict(p.split("=", 1) for p in base64.b64decode(el.text or "").decode().split("&") if "=" in p)
            if (pairs.get("method") == "auth.xmpp_login" and pairs.get("nonce") == self.nonce
                    and pairs.get("v") == "1" and pairs.get("call_id", "").isdigit()
                    and pairs.get("api_key") and pairs.get("access_token") == self.args.token):
                self.authed = True
                self.send('<success xmlns="urn:ietf:params:xml:ns:xmpp-sasl" />')
            else:
                self.send('<failure xmlns="urn:ietf:params:xml:ns:xmpp-sasl"><not-authorized />'
                          '</failure></stream:stream>')
                return False
        elif name == "iq" and "bind" in child:
            res = child["bind"].find("{urn:ietf:params:xml:ns:xmpp-bind}resource")
            self.resource = res.text if res is not None else "none"
            self.send('<iq type="result" id=%s><bind xmlns="urn:ietf:params:xml:ns:xmpp-bind"><jid>%s/%s</jid>'
                      '</bind></iq>' % (quoteattr(el.get("id", "")), ME, escape(self.resource)))
        elif name == "iq" and "session" in child:
            self.send('<iq type="result" id=%s><session xmlns="urn:ietf:params:xml:ns:xmpp-session" /></iq>'
                      % quoteattr(el.get("id", "")))
        elif name == "iq" and "query" in child:
            items = "".join('<item jid="%s" name=%s subscription="both">%s</item>'
                            % (jid, quoteattr(n), "".join("<group>%s</group>" % escape(g) for g in groups))
                            for jid, (n, groups, _) in FRIENDS.items())
            self.send('<iq type="result" id=%s to="%s/%s"><query xmlns="jabber:iq:roster">%s</query></iq>'
                      % (quoteattr(el.get("id", "")), ME, escape(self.resource), items))
        elif name == "presence":
            self.send("".join('<presence from="%s" to="%s/%s">%s</presence>' % (jid, ME, escape(self.resource), p)
                              for jid, (_, _, p) in FRIENDS.items() if p))
        elif name == "message" and "body" in child:
            to = el.get("to", "")
            if to in FRIENDS:
                thread = child["thread"].text if "thread" in child else ""
                self.send('<message from="%s" to="%s/%s" type="chat"><body>%s</body><thread>%s</thread></message>'
                          % (to, ME, escape(self.resource), escape("echo: " + (child["body"].text or "")),
                             escape(thread or "")))
        return True


def serve(conn, args):
    try:
        Session(conn, args).run()
    except (OSError, ssl.SSLError, ET.ParseError) as e:
        log("ERROR %s" % e)
    finally:
        conn.close()


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=5222)
    p.add_argument("--token", required=True)
    p.add_argument("--tls", nargs=2, metavar=("CERT", "KEY"))
    args = p.parse_args()
    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(("127.0.0.1", args.port))
    srv.listen(8)
    log("PORT %d" % srv.getsockname()[1])
    while True:
        conn, _ = srv.accept()
        threading.Thread(target=serve, args=(conn, args), daemon=True).start()


if __name__ == "__main__":
    main()
