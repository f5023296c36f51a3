#!/usr/bin/env python3
"""STAND-IN: the operator's network, as ZalbeLor reaches it through its HTTP proxy (http_proxy).

One small server plays the operator's captive-portal gateway (WISPr 1.0) and its web servers:
  connect.portal-operator.example      the connection test: a 302 to the landing page, its body
                                       DATA_DIR/portal.html (the WISPr Redirect block), until this
                                       client has logged in, and 200 after
  hospitality.portal-operator.example  /login (WISPr AuthenticationReply to the login form in the
                                       POST body, which has to name its OriginatingServer),
                                       /logoff (LogoffReply), /landing and /abort as plain pages
  api.portal-operator.example          /ssids and /hotspots, served from DATA_DIR/ssids.json and
                                       DATA_DIR/hotspots.json
  www.portal-operator.example          /appcast.xml from DATA_DIR/appcast.xml, /products as a page
Accounts are the lines of DATA_DIR/accounts.txt: USER PASSWORD [PRODUCT]. A missing data file is
answered with 404. Usage: server.py PORT DATA_DIR
"""
import os
import sys
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORTAL = "http://hospitality.portal-operator.example"
logged_in = {}


def wispr(block):
    return '<?xml version="1.0" encoding="UTF-8"?>\n<WISPAccessGatewayParam>\n%s\n</WISPAccessGatewayParam>' % block


def accounts():
    found = {}
    with open(os.path.join(DATA_DIR, "accounts.txt")) as f:
        for line in f:
            words = line.split()
            if words and not words[0].startswith("#"):
                found[words[0]] = (words[1], words[2] if len(words) > 2 else None)
    return found


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body="", content_type="text/html", headers=()):
        data = body.encode()
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def page(self, title):
        self.answer(200, "<html><head><title>%s</title></head><body><h1>%s</h1></body></html>" % (title, title))

    def data_file(self, name, content_type, code=200, headers=()):
        path = os.path.join(DATA_DIR, name)
        if not os.path.exists(path):
            return self.answer(404, "no " + name, "text/plain")
        with open(path) as f:
            self.answer(code, f.read(), content_type, headers)

    def do_POST(self):
        self.do_GET()

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "")).split(":")[0]
        length = int(self.headers.get("Content-Length") or 0)
        params = urllib.parse.parse_qs(self.rfile.read(length).decode()) if length else {}
        client = self.client_address[0]
        route = (host, url.path)

        if route == ("connect.portal-operator.example", "/test.html"):
            if client in logged_in:
                return self.page("Success")
            return self.data_file("portal.html", "text/html", 302, [("Location", PORTAL + "/landing?venue=harbour-hotel")])
        if route == ("hospitality.portal-operator.example", "/login"):
            user = params.get("UserName", [""])[0]
            if user.startswith("MYCLOUD/"):
                user = user[len("MYCLOUD/"):]
            account = accounts().get(user)
            if not params.get("OriginatingServer"):
                code, message, logoff = 255, "NO_ORIGINATING_SERVER", ""
            elif client in logged_in:
                code, message, logoff = 100, "ALREADY_LOGGED_IN", ""
            elif account is None or account[0] != params.get("Password", [""])[0]:
                code, message, logoff = 100, "INVALID_ACCOUNT", ""
            elif account[1] is None:
                code, message, logoff = 100, "NO_AVAILABLE_PRODUCT", ""
            else:
                logged_in[client] = user
                code, message = 50, "Login succeeded"
                logoff = "<LogoffURL>%s/logoff?user=%s&venue=harbour-hotel</LogoffURL>" % (PORTAL, user)
            return self.answer(200, wispr("""<AuthenticationReply>
<MessageType>120</MessageType>
<ResponseCode>%d</ResponseCode>
<ReplyMessage>%s</ReplyMessage>
%s
</AuthenticationReply>""" % (code, message, logoff)))
        if route == ("hospitality.portal-operator.example", "/logoff"):
            logged_in.pop(client, None)
            return self.answer(200, wispr("""<LogoffReply>
<MessageType>130</MessageType>
<ResponseCode>150</ResponseCode>
</LogoffReply>"""))
        if route == ("hospitality.portal-operator.example", "/landing"):
            return self.page("Welcome to Harbour Hotel Wi-Fi")
        if route == ("hospitality.portal-operator.example", "/abort"):
            return self.page("Login aborted")
        if route == ("www.portal-operator.example", "/products"):
            return self.page("ZalbeLor Wi-Fi products")
        if route == ("www.portal-operator.example", "/appcast.xml"):
            return self.data_file("appcast.xml", "application/rss+xml")
        if route == ("api.portal-operator.example", "/ssids"):
            return self.data_file("ssids.json", "application/json")
        if route == ("api.portal-operator.example", "/hotspots"):
            return self.data_file("hotspots.json", "application/json")
        self.answer(404, "not served here: " + self.path, "text/plain")


if __name__ == "__main__":
    DATA_DIR = sys.argv[2]
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
