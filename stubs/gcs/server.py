#!/usr/bin/env python3
"""Stand-in for Google Cloud Storage on localhost.

Keeps objects as files under a folder and answers what Google.Cloud.Storage.V1's StorageClient
and UrlSigner use: resumable uploads, object metadata and media, delete, rewrite (copy), and reads
at the public or V4-signed URL of an object. The JSON API takes the service account's self-signed
JWT as bearer token until it expires; a signed URL is served until X-Goog-Date + X-Goog-Expires.
RSA signatures are not checked.

usage: server.py PORT FOLDER
"""
import base64, datetime, gzip, json, os, secrets, sys, time, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT, ROOT = int(sys.argv[1]), os.path.abspath(sys.argv[2])
UPLOADS = {}


def paths(bucket, name):
    data = os.path.join(ROOT, "objects", bucket, *name.split("/"))
    meta = os.path.join(ROOT, "meta", bucket, *name.split("/")) + ".json"
    if not os.path.abspath(data).startswith(ROOT):
        raise ValueError("bad object name")
    return data, meta


def save(bucket, name, body, content_type, acl):
    data, meta = paths(bucket, name)
    for p in (data, meta):
        os.makedirs(os.path.dirname(p), exist_ok=True)
    with open(data, "wb") as f:
        f.write(body)
    now = datetime.datetime.now(datetime.timezone.utc).isoformat().replace("+00:00", "Z")
    info = {"kind": "storage#object", "bucket": bucket, "name": name, "id": f"{bucket}/{name}/1",
            "generation": "1", "size": str(len(body)), "contentType": content_type or "application/octet-stream",
            "timeCreated": now, "updated": now, "public": acl == "publicRead",
            "mediaLink": f"http://localhost:{PORT}/download/storage/v1/b/{bucket}/o/{urllib.parse.quote(name, safe='')}?alt=media"}
    with open(meta, "w") as f:
        json.dump(info, f)
    return info


def load(bucket, name):
    data, meta = paths(bucket, name)
    if not os.path.exists(meta):
        return None, None
    with open(meta) as f, open(data, "rb") as g:
        return json.load(f), g.read()


def remove(bucket, name):
    for p in paths(bucket, name):
        if os.path.exists(p):
            os.remove(p)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body=b"", content_type="application/json", headers=None):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        self.send_response(status)
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        if body or status not in (204, 304):
            self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, status, message):
        self.reply(status, {"error": {"code": status, "message": message, "errors": [{"message": message}]}})

    def parts(self):
        """The request's path segments and query; reads its body (always, so a kept-alive connection stays in step)."""
        self.body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.headers.get("Content-Encoding") == "gzip":
            self.body = gzip.decompress(self.body)
        url = urllib.parse.urlsplit(self.path)
        return [urllib.parse.unquote(p) for p in url.path.split("/")[1:]], dict(urllib.parse.parse_qsl(url.query))

    def authorised(self):
        try:
            payload = self.headers.get("Authorization", "").removeprefix("Bearer ").split(".")[1]
            claims = json.loads(base64.urlsafe_b64decode(payload + "=" * (-len(payload) % 4)))
            if claims["iss"] and claims["exp"] > time.time():
                return True
        except (IndexError, KeyError, ValueError):
            pass
        self.error(401, "Invalid Credentials")
        return False

    def log_message(self, *args):
        pass

    def do_POST(self):
        p, q = self.parts()
        if not self.authorised():
            return
        if p[:4] == ["upload", "storage", "v1", "b"] and len(p) == 6 and q.get("uploadType") == "resumable":
            meta = json.loads(self.body or b"{}")
            upload_id = secrets.token_hex(8)
            UPLOADS[upload_id] = (p[4], meta.get("name") or q.get("name"), meta.get("contentType") or self.headers.get("X-Upload-Content-Type"), q.get("predefinedAcl"), bytearray())
            location = f"http://localhost:{PORT}/upload/storage/v1/b/{p[4]}/o?uploadType=resumable&upload_id={upload_id}"
            return self.reply(200, b"", headers={"Location": location})
        if len(p) == 11 and p[:3] == ["storage", "v1", "b"] and p[6] == "rewriteTo":
            info, data = load(p[3], p[5])
            if info is None:
                return self.error(404, "No such object")
            new = save(p[8], p[10], data, info["contentType"], q.get("destinationPredefinedAcl"))
            return self.reply(200, {"kind": "storage#rewriteResponse", "totalBytesRewritten": new["size"],
                                    "objectSize": new["size"], "done": True, "resource": new})
        self.error(404, "Not found")

    def do_PUT(self):
        p, q = self.parts()
        upload = UPLOADS.get(q.get("upload_id", ""))
        if upload is None:
            return self.error(404, "No such upload")
        bucket, name, content_type, acl, buffer = upload
        buffer.extend(self.body)
        total = self.headers.get("Content-Range", "").rpartition("/")[2]
        if total not in ("", "*") and len(buffer) < int(total):
            return self.reply(308, b"", headers={"Range": f"bytes=0-{len(buffer) - 1}"})
        del UPLOADS[q["upload_id"]]
        self.reply(200, save(bucket, name, bytes(buffer), content_type, acl))

    def do_GET(self):
        p, q = self.parts()
        if len(p) in (6, 7) and p[-2] == "o" and p[-4] == "b" and p[-5] == "v1":
            if not self.authorised():
                return
            info, data = load(p[-3], p[-1])
            if info is None:
                return self.error(404, "No such object")
            if q.get("alt") == "media":
                return self.reply(200, data, info["contentType"])
            return self.reply(200, info)
        if len(p) >= 2:
            info, data = load(p[0], "/".join(p[1:]))
            if info is None:
                return self.error(404, "No such object")
            if "X-Goog-Signature" in q:
                signed = datetime.datetime.strptime(q.get("X-Goog-Date", ""), "%Y%m%dT%H%M%SZ").replace(tzinfo=datetime.timezone.utc)
                if datetime.datetime.now(datetime.timezone.utc) > signed + datetime.timedelta(seconds=int(q.get("X-Goog-Expires", "0"))):
                    return self.error(400, "Request has expired")
            elif not info["public"]:
                return self.error(403, "Anonymous caller does not have storage.objects.get access")
            return self.reply(200, data, info["contentType"])
        self.error(404, "Not found")

    def do_DELETE(self):
        p, q = self.parts()
        if not self.authorised():
            return
        if len(p) == 6 and p[:3] == ["storage", "v1", "b"]:
            if load(p[3], p[5])[0] is None:
                return self.error(404, "No such object")
            remove(p[3], p[5])
            return self.reply(204)
        self.error(404, "Not found")


if __name__ == "__main__":
    os.makedirs(ROOT, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
