#!/usr/bin/env python3
"""Stand-in for the VPN gateway and its SAML identity provider, for SAML sign-in runs.

Usage: gateway.py PORT [--https]
Listens on 127.0.0.1:PORT; with --https on a fresh self-signed certificate made with openssl.
  GET  /remote/saml/start          sets the endpoint cookie and answers an HTTP-POST binding page
  POST /remote/saml/start  UID=u   the same page for user u (how ipsecvpn starts)
  POST /remote/saml/login          reads the user from the SAMLResponse; answers username and tokenid
Each request is logged to stderr: method, path, the user read, and the values issued.
"""
import base64
import html
import http.server
import re
import secrets
import ssl
import subprocess
import sys
import tempfile
import urllib.parse
import uuid

# The endpoint cookie's name carries the marker that the client's ZTNA rule looks for.
ENDPOINT_COOKIE = "FTNT-EP"


class Gateway(http.server.BaseHTTPRequestHandler):
    def log_message(self, format, *args):
        pass

    def log(self, user="", issued=""):
        sys.stderr.write(f"{self.command} {self.path} user={user} {issued}\n")
        sys.stderr.flush()

    def form(self):
        length = int(self.headers.get("Content-Length") or 0)
        return urllib.parse.parse_qs(self.rfile.read(length).decode())

    def answer(self, page, headers=()):
        body = page.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)

    def binding_page(self, user, headers=(), issued=""):
        assertion = (f'<samlp:Response xmlns:samlp="urn:oasis:names:tc:SAML:2.0:protocol" ID="_{uuid.uuid4().hex}">'
                     f'<saml:Assertion xmlns:saml="urn:oasis:names:tc:SAML:2.0:assertion" ID="_{uuid.uuid4().hex}">'
                     f'<saml:Subject><saml:NameID>{html.escape(user)}</saml:NameID></saml:Subject>'
                     f'</saml:Assertion></samlp:Response>')
        saml_response = base64.b64encode(assertion.encode()).decode()
        relay_state = secrets.token_urlsafe(12)
        self.log(user, f"{issued} SAMLResponse={saml_response} RelayState={relay_state}".strip())
        self.answer(f"""<html><head><title>Identity provider</title></head>
<body onload="document.forms[0].submit()">
<p>Signing in {html.escape(user)}</p>
<form method="post" action="/remote/saml/login">
<input type="hidden" name="SAMLResponse" value="{saml_response}">
<input type="hidden" name="RelayState" value="{html.escape(relay_state)}">
<input type="submit" value="Continue">
</form>
</body></html>
""", headers)

    def do_GET(self):
        if urllib.parse.urlparse(self.path).path != "/remote/saml/start":
            self.log()
            self.send_error(404)
            return
        cookie = secrets.token_hex(16)
        self.binding_page("guest", [("Set-Cookie", f"{ENDPOINT_COOKIE}={cookie}; Path=/")], f"{ENDPOINT_COOKIE}={cookie}")

    def do_POST(self):
        path = urllib.parse.urlparse(self.path).path
        fields = self.form()
        if path == "/remote/saml/start":
            self.binding_page(fields.get("UID", [""])[0])
        elif path == "/remote/saml/login":
            assertion = base64.b64decode(fields.get("SAMLResponse", [""])[0]).decode(errors="replace")
            found = re.search(r"<saml:NameID>(.*?)</saml:NameID>", assertion)
            user = html.unescape(found.group(1)) if found else ""
            token = secrets.token_hex(16)
            self.log(user, f"tokenid={token}")
            self.answer(f"""<html><head><title>Signed in</title></head>
<body>
<p>Signed in as {html.escape(user)}</p>
<form>
<input type="hidden" name="username" value="{html.escape(user)}">
<input type="hidden" name="tokenid" value="{token}">
</form>
</body></html>
""")
        else:
            self.log()
            self.send_error(404)


def main():
    port = int(sys.argv[1])
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Gateway)
    if "--https" in sys.argv[2:]:
        folder = tempfile.mkdtemp()
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=localhost",
                        "-keyout", f"{folder}/key.pem", "-out", f"{folder}/cert.pem"], check=True, capture_output=True)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(f"{folder}/cert.pem", f"{folder}/key.pem")
        server.socket = context.wrap_socket(server.socket, server_side=True)
    sys.stderr.write(f"listening on 127.0.0.1:{port}\n")
    sys.stderr.flush()
    server.serve_forever()


if __name__ == "__main__":
    main()
