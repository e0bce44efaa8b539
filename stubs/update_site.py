#!/usr/bin/env python3
"""Stand-in for the maker's update site: a proxy on 127.0.0.1 that answers CONNECT (the controller
reaches it as its http_proxy) and then serves the files of a folder over TLS, by the requested path.
Its certificate, for extensions.mitavan.example, is made once per home folder in ~/.update_site.pem
and added to Mono's trusted certificates with cert-sync. Usage: update_site.py FOLDER PORT"""
import functools, http.server, os, ssl, subprocess, sys

pem = os.path.expanduser('~/.update_site.pem')
if not os.path.exists(pem):
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '3650',
                    '-subj', '/CN=extensions.mitavan.example', '-addext',
                    'subjectAltName=DNS:extensions.mitavan.example', '-keyout', pem, '-out', pem],
                   check=True, stderr=subprocess.DEVNULL)
    subprocess.run(['cert-sync', '--user', pem], check=True, stdout=subprocess.DEVNULL)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(pem)


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.connection = context.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile('rb')
        self.wfile = self.connection.makefile('wb')
        self.close_connection = False


http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2])),
                                functools.partial(Handler, directory=sys.argv[1])).serve_forever()
