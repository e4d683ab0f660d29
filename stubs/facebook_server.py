#!/usr/bin/env python3
"""Stand-in for the Facebook servers the program talks to: the Graph API, the legacy REST
methods (notifications.get, status.set, fql.query) and the sign-in, over HTTPS on 127.0.0.1.

It keeps its data in memory, seeded from stubs/facebook_data.json, and does the real work:
posts are stored and read back, likes and comments change the counts, deletes remove, status
updates show in statuses, notifications are marked read, uploads are kept in the user's photos
and FQL answers from the stored photos. Pictures are drawn as PNGs of each object's colour.
A request without a user's token gets the Graph's error JSON.

    python3 stubs/facebook_server.py --cert localhost.pem --key localhost.key [--port 8443]

It prints "PORT <n>" once it listens. The client reaches it with the Domain setting
"stub@localhost:<n>/fb": https://graph.stub@localhost:<n>/fb.com/me becomes /fb.com/me here.
"""
import argparse, email, email.policy, gzip, json, math, os, re, ssl, struct, sys, threading, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

LOCK = threading.Lock()
DB = {}
CODES = {}
NEXT = [9000]


def stamp(age):
    return time.strftime("%Y-%m-%dT%H:%M:%S+0000", time.gmtime(time.time() - age))


def new_id():
    NEXT[0] += 1
    return str(NEXT[0])


def load(path):
    with open(path) as f:
        data = json.load(f)
    for kind in ("users", "albums", "photos", "posts", "notifications", "events", "places", "checkins"):
        for o in data[kind]:
            o["kind"] = kind
            o["time"] = stamp(o.get("age", 0))
            o.setdefault("likes", [])
            DB[o["id"]] = o
    for o in data["posts"]:
        o["comments"] = [add_comment(c["from"], c["message"], c.get("age", 0), c.get("likes", 0)) for c in o["comments"]]
    for photo, comments in data["photo_comments"].items():
        DB[photo]["comments"] = [add_comment(c["from"], c["message"], c.get("age", 0), c.get("likes", 0)) for c in comments]
    for u in data["users"]:
        u["statuses"] = []


def add_comment(frm, message, age=0, likes=0):
    cid = new_id()
    DB[cid] = {"id": cid, "kind": "comments", "from": frm, "message": message, "time": stamp(age), "likes": likes}
    return cid


def person(uid):
    u = DB.get(uid, {})
    return {"id": uid, "name": u.get("name", "")}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"
    timeout = 20

    def log_message(self, fmt, *args):
        print("%s %s" % (self.command, self.path), flush=True)

    # -- plumbing
    def base(self):
        return "https://" + self.headers.get("Host", "localhost")

    def image_url(self, name):
        return self.base() + "/images/" + name + ".png"

    def send(self, status, body, ctype="text/javascript; charset=UTF-8", headers=()):
        if not isinstance(body, bytes):
            body = (body if isinstance(body, str) else json.dumps(body)).encode("utf-8")
        extra = list(headers)
        if ctype.startswith("text/") and "gzip" in self.headers.get("Accept-Encoding", ""):
            body = gzip.compress(body)
            extra.append(("Content-Encoding", "gzip"))
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in extra:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def error(self, message, kind="OAuthException", status=400):
        self.send(status, {"error": {"type": kind, "message": message}})

    def params(self):
        url = urlparse(self.path)
        fields = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        ctype = self.headers.get("Content-Type", "")
        if ctype.startswith("multipart/form-data"):
            body = b"Content-Type: " + ctype.encode() + b"\r\n\r\n" + self.rfile.read(length)
            for part in email.message_from_bytes(body, policy=email.policy.HTTP).iter_parts():
                data = part.get_payload(decode=True)
                name = part.get_param("name", header="content-disposition")
                fields[name] = (part.get_filename(), part.get_content_type(), data) if part.get_filename() else data.decode("utf-8")
        elif length:
            body = self.rfile.read(length).decode("utf-8")
            fields.update({k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()})
        # Everything up to and including the "<domain>.com" segment is the Domain setting's part.
        m = re.match(r"^/[^/]*\.com(/.*)?$", url.path)
        path = (m.group(1) or "/") if m else url.path
        return path, fields

    def me(self, fields):
        token = fields.get("access_token")
        return next((u for u in DB.values() if u["kind"] == "users" and token and u["token"] == token), None)

    # -- verbs
    def do_GET(self):
        self.handle_request("GET")

    def do_POST(self):
        self.handle_request("POST")

    def do_DELETE(self):
        self.handle_request("DELETE")

    def handle_request(self, verb):
        path, fields = self.params()
        parts = [p for p in path.split("/") if p]
        if parts[:1] == ["images"]:
            return self.image(parts[1])
        if parts == ["oauth", "access_token"]:
            return self.sign_in(fields)
        if parts == ["oauth", "authorize"]:
            return self.authorize(verb, fields)
        with LOCK:
            user = self.me(fields)
            if user is None:
                return self.error("Invalid OAuth access token.")
            if parts[:1] == ["method"]:
                return self.rest(parts[1], fields, user)
            parts = [user["id"] if p == "me" else p for p in parts]
            if verb == "GET":
                return self.graph_get(parts, fields, user)
            if verb == "DELETE" or fields.get("method") == "delete":
                return self.delete(parts, user)
            return self.graph_post(parts, fields, user)

    # -- sign-in: the password grant, or a code from the web dialog, answers like the Graph's old
    # access_token endpoint
    def login(self, fields):
        email = fields.get("username") or fields.get("email")
        user = next((u for u in DB.values() if u["kind"] == "users" and u["email"] == email), None)
        return user if user is not None and fields.get("password") == user["password"] else None

    def sign_in(self, fields):
        user = DB.get(CODES.pop(fields.get("code"), None)) if "code" in fields else self.login(fields)
        if user is None:
            return self.error("Invalid username or password.")
        self.send(200, "access_token=" + user["token"] + "&expires=0", "text/plain")

    def authorize(self, verb, fields):
        user = self.login(fields) if verb == "POST" else None
        if user is not None:
            code = new_id()
            CODES[code] = user["id"]
            return self.send(302, b"", "text/html", [("Location", fields["redirect_uri"] + "?code=" + code)])
        form = ('<html><body><form method="post"><input type="hidden" name="redirect_uri" value="%s">'
                '<p>E-mail <input name="email"></p><p>Password <input name="password" type="password"></p>'
                '<p><input type="submit" value="Log in"></p></form></body></html>') % fields.get("redirect_uri", "").replace('"', "&quot;")
        self.send(200, form, "text/html")

    # -- reading
    def render(self, o, user):
        kind = o["kind"]
        if kind == "users":
            r = {k: o[k] for k in ("id", "name", "first_name", "last_name", "email", "gender", "birthday",
                                   "hometown", "education") if k in o}
            r.update(link="https://www.facebook.com/profile.php?id=" + o["id"], updated_time=o["time"], verified=True)
            return r
        if kind == "posts":
            r = {"id": o["id"], "from": person(o["from"]), "message": o.get("message", ""), "type": o["type"],
                 "created_time": o["time"], "updated_time": o["time"],
                 "actions": [{"name": "Comment", "link": "https://www.facebook.com/" + o["id"]},
                             {"name": "Like", "link": "https://www.facebook.com/" + o["id"]}],
                 "likes": {"data": [person(u) for u in o["likes"]], "count": len(o["likes"])},
                 "comments": {"data": [self.render(DB[c], user) for c in o["comments"]], "count": len(o["comments"])}}
            if o.get("to"):
                r["to"] = {"data": [person(u) for u in o["to"]]}
            if o.get("photo"):
                photo = DB[o["photo"]]
                r.update(name=photo["name"], picture=self.image_url(photo["id"]), icon=self.image_url("icon"),
                         link="https://www.facebook.com/photo.php?fbid=%s&set=a.%s&type=1" % (photo["id"], photo.get("album", "")))
            return r
        if kind == "photos":
            source = self.image_url(o["id"])
            return {"id": o["id"], "from": person(o["from"]), "name": o.get("name", ""), "picture": source, "source": source,
                    "height": o["height"], "width": o["width"], "link": "https://www.facebook.com/photo.php?fbid=" + o["id"],
                    "icon": self.image_url("icon"), "created_time": o["time"], "updated_time": o["time"],
                    "images": [{"height": o["height"], "width": o["width"], "source": source}], "tags": {"data": []},
                    "comments": {"data": [self.render(DB[c], user) for c in o.get("comments", [])], "count": len(o.get("comments", []))}}
        if kind == "comments":
            return {"id": o["id"], "from": person(o["from"]), "message": o["message"], "created_time": o["time"], "likes": o["likes"]}
        if kind == "albums":
            count = sum(1 for p in DB.values() if p["kind"] == "photos" and p.get("album") == o["id"])
            return {"id": o["id"], "from": person(o["from"]), "name": o["name"], "description": o.get("description", ""),
                    "count": count, "created_time": o["time"], "updated_time": o["time"], "type": "normal"}
        if kind == "notifications":
            return {"id": o["id"], "from": person(o["from"]), "to": person(user["id"]), "title": o["title"],
                    "application": {"id": "2719290516", "name": "Wall"}, "link": "https://www.facebook.com/" + o["object"],
                    "unread": o["unread"], "created_time": o["time"], "updated_time": o["time"]}
        if kind == "events":
            return {"id": o["id"], "name": o["name"], "location": o["location"], "rsvp_status": o["rsvp_status"],
                    "start_time": stamp(-o["start_in"]), "end_time": stamp(-o["start_in"] - 3600 * o["hours"])}
        if kind == "places":
            return {"id": o["id"], "name": o["name"], "location": o["location"]}
        if kind == "checkins":
            return {"id": o["id"], "from": person(o["from"]), "message": o["message"], "created_time": o["time"],
                    "place": self.render(DB[o["place"]], user)}
        if kind == "notes":
            return {"id": o["id"], "from": person(o["from"]), "subject": o["subject"], "message": o["message"],
                    "created_time": o["time"], "updated_time": o["time"]}
        return {"id": o["id"]}

    def edges(self, owner, name, user):
        objs = [o for o in DB.values() if o["kind"] != "users"]
        newest = lambda items: sorted(items, key=lambda o: o["time"], reverse=True)
        if name == "feed":
            return newest(o for o in objs if o["kind"] == "posts" and (owner["id"] in o.get("to", []) or
                                                                       o["from"] == owner["id"] and not o.get("to")))
        if name == "home":
            people = [owner["id"]] + owner.get("friends", [])
            return newest(o for o in objs if o["kind"] == "posts" and o["from"] in people)
        if name == "posts":
            return newest(o for o in objs if o["kind"] == "posts" and o["from"] == owner["id"])
        if name in ("friends", "members"):
            return [DB[f] for f in owner.get("friends", [])]
        if name == "photos":
            return [o for o in objs if o["kind"] == "photos" and
                    (o.get("album") == owner["id"] if owner["kind"] == "albums" else o["from"] == owner["id"])]
        if name in ("albums", "notes"):
            return [o for o in objs if o["kind"] == name and o["from"] == owner["id"]]
        if name == "statuses":
            return [{"kind": "raw", "id": s["id"], "from": person(owner["id"]), "message": s["message"],
                     "updated_time": s["time"]} for s in reversed(owner.get("statuses", []))]
        if name == "comments":
            return [DB[c] for c in owner.get("comments", [])]
        if name == "likes" and owner["kind"] != "users":
            return [DB[u] for u in owner["likes"]]
        if name == "notifications":
            return newest(o for o in objs if o["kind"] == "notifications")
        if name == "events":
            return [DB[e] for e in owner.get("events", [])]
        if name == "checkins":
            return [o for o in objs if o["kind"] == "checkins" and o["from"] == owner["id"]]
        if name in ("groups", "activities", "interests", "music", "books", "movies", "television", "likes"):
            items = owner.get(name, [])
            return [{"kind": "raw", **(i if isinstance(i, dict) else {"id": str(abs(hash(i)) % 10 ** 8), "name": i})} for i in items]
        return []

    def page(self, items, user):
        data = [{k: v for k, v in o.items() if k != "kind"} if o["kind"] == "raw" else self.render(o, user) for o in items]
        return {"data": data, "paging": {"previous": "", "next": ""}}

    def graph_get(self, parts, fields, user):
        if parts == ["search"]:
            return self.search(fields, user)
        owner = DB.get(parts[0]) if parts else None
        if owner is None:
            return self.error("(#803) Some of the aliases you requested do not exist: " + "/".join(parts), "OAuthException", 404)
        if len(parts) == 1:
            return self.send(200, self.render(owner, user))
        if parts[1] == "picture":
            return self.send(302, b"", "image/png", [("Location", self.image_url(parts[0]))])
        self.send(200, self.page(self.edges(owner, parts[1], user), user))

    def search(self, fields, user):
        if fields.get("type") == "checkin":
            return self.send(200, self.page([o for o in DB.values() if o["kind"] == "checkins"], user))
        if fields.get("type") != "place":
            return self.error("Unsupported search type", "GraphMethodException")
        lat, lon = (float(v) for v in fields.get("center", "0,0").split(","))
        distance, text = float(fields.get("distance", 1000)), fields.get("search", "").lower()

        def metres(p):
            la, lo = math.radians(p["location"]["latitude"]), math.radians(p["location"]["longitude"])
            a = math.sin((la - math.radians(lat)) / 2) ** 2 + math.cos(la) * math.cos(math.radians(lat)) * math.sin((lo - math.radians(lon)) / 2) ** 2
            return 6371000 * 2 * math.asin(math.sqrt(a))
        found = [p for p in DB.values() if p["kind"] == "places" and metres(p) <= distance and text in p["name"].lower()]
        self.send(200, self.page(sorted(found, key=metres), user))

    # -- changing
    def graph_post(self, parts, fields, user):
        target = DB.get(parts[0]) if parts else None
        if target is None:
            return self.error("Unknown object", "GraphMethodException", 404)
        name = parts[1] if len(parts) > 1 else None
        if name == "feed":
            pid = "%s_%s" % (user["id"], new_id())
            DB[pid] = {"id": pid, "kind": "posts", "from": user["id"], "message": fields.get("message", ""), "type": "status",
                       "time": stamp(0), "likes": [], "comments": [], "to": [] if target is user else [target["id"]]}
            return self.send(200, {"id": pid})
        if name == "likes":
            if user["id"] not in target["likes"]:
                target["likes"].append(user["id"])
            return self.send(200, "true")
        if name == "comments":
            cid = add_comment(user["id"], fields.get("message", ""))
            target.setdefault("comments", []).append(cid)
            return self.send(200, {"id": cid})
        if name == "albums":
            aid = new_id()
            DB[aid] = {"id": aid, "kind": "albums", "from": user["id"], "name": fields.get("name", ""),
                       "description": fields.get("description", ""), "time": stamp(0), "likes": []}
            return self.send(200, {"id": aid})
        if name == "notes":
            nid = new_id()
            DB[nid] = {"id": nid, "kind": "notes", "from": user["id"], "subject": fields.get("subject", ""),
                       "message": fields.get("message", ""), "time": stamp(0), "likes": []}
            return self.send(200, {"id": nid})
        if name == "photos":
            source = fields.get("source")
            if not isinstance(source, tuple) or not source[2]:
                return self.error("(#324) Requires upload file", "OAuthException")
            pid = new_id()
            DB[pid] = {"id": pid, "kind": "photos", "from": user["id"], "name": fields.get("message", ""),
                       "album": target["id"] if target["kind"] == "albums" else None, "data": source[2],
                       "file": source[0], "width": 0, "height": 0, "time": stamp(0), "likes": []}
            return self.send(200, {"id": pid})
        if name is None and target["kind"] == "notifications" and "unread" in fields:
            target["unread"] = int(fields["unread"])
            return self.send(200, "true")
        self.error("Unsupported post request.", "GraphMethodException")

    def delete(self, parts, user):
        target = DB.get(parts[0]) if len(parts) == 1 else None
        if target is None or target.get("from") != user["id"]:
            return self.error("(#200) Permissions error", "OAuthException", 403)
        del DB[parts[0]]
        self.send(200, "true")

    def rest(self, method, fields, user):
        if method == "status.set":
            user["statuses"].append({"id": new_id(), "message": fields.get("status", ""), "time": stamp(0)})
            return self.send(200, "true")
        if method == "notifications.get":
            unread = [n for n in DB.values() if n["kind"] == "notifications" and n["unread"]]
            return self.send(200, {"messages": {"unread": 0, "most_recent": 0}, "pokes": {"unread": 0, "most_recent": 0},
                                   "shares": {"unread": len(unread), "most_recent": int(unread[0]["id"].split("_")[1]) if unread else 0},
                                   "friend_requests": [], "group_invites": [], "event_invites": []})
        if method == "fql.query":
            m = re.search(r"object_id\s*=\s*\\?\"?(\w+)", fields.get("query", ""))
            photo = DB.get(m.group(1)) if m else None
            if photo is None or photo["kind"] != "photos":
                return self.send(200, [])
            album = [p for p in DB.values() if p["kind"] == "photos" and p.get("album") == photo.get("album") and p.get("album")] or [photo]
            return self.send(200, [{"object_id": int(p["id"]), "src_big": self.image_url(p["id"])} for p in sorted(album, key=lambda p: p["id"])])
        self.error("Unknown method", "GraphMethodException")

    # -- pictures
    def image(self, name):
        oid = name.split(".")[0]
        with LOCK:
            o = DB.get(oid, {})
        if "data" in o:
            return self.send(200, o["data"], "image/" + ("jpeg" if o["file"].lower().endswith(("jpg", "jpeg")) else "png"))
        width, height = o.get("width", 100), o.get("height", 100)
        self.send(200, png(width, height, o.get("color", "808080")), "image/png")


def png(width, height, color):
    """A picture of the colour with a white disc in the middle, as a PNG."""
    r, g, b = (int(color[i:i + 2], 16) for i in (0, 2, 4))
    radius = min(width, height) / 4
    rows = []
    for y in range(height):
        row = bytearray([0])
        for x in range(width):
            inside = (x - width / 2) ** 2 + (y - height / 2) ** 2 < radius ** 2
            row += bytes((255, 255, 255) if inside else (r, g, b))
        rows.append(bytes(row))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)) +
            chunk(b"IDAT", zlib.compress(b"".join(rows))) + chunk(b"IEND", b""))


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8443)
    p.add_argument("--cert", required=True)
    p.add_argument("--key", required=True)
    p.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "facebook_data.json"))
    args = p.parse_args()
    load(args.data)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(args.cert, args.key)
    # The handshake runs in each request's thread, so a client that stops midway holds up only
    # its own connection.
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    print("PORT %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
