#!/usr/bin/python3
# Stand-in for the site's two SMTP servers (localhost:25 and smtp.gmail.com:587), which cannot be
# had here: offers STARTTLS, asks for no login, like a local relay, and keeps each message it
# receives in FOLDER as a Maildir.
# Usage: /usr/bin/python3 stubs/smtp_server.py PORT FOLDER CERT KEY
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox

port, folder, cert, key = sys.argv[1:5]
tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
# Mono 6.8's SmtpClient negotiates TLS 1.0 with a SHA-1 suite.
tls.minimum_version = ssl.TLSVersion.TLSv1
tls.set_ciphers("DEFAULT:@SECLEVEL=0")
tls.load_cert_chain(cert, key)
Controller(Mailbox(folder), hostname="127.0.0.1", port=int(port), tls_context=tls,
           auth_exclude_mechanism=["LOGIN", "PLAIN"]).start()
threading.Event().wait()
