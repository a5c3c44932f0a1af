# Stand-in for the site's outside mail server (smtp.office365.com): SMTP on 127.0.0.1:587 with
# STARTTLS and AUTH, that stores every message in the Maildir given as its argument.
# Run with /usr/bin/python3 (Debian's python3-aiosmtpd); run.sh makes cert.pem and key.pem beside it.
import ssl, sys, threading
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

here = sys.path[0]
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.minimum_version = ssl.TLSVersion.TLSv1  # Mono's SmtpClient starts TLS 1.0 only
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(here + "/cert.pem", here + "/key.pem")
Controller(Mailbox(sys.argv[1]), hostname="127.0.0.1", port=587, tls_context=context,
           authenticator=lambda *args: AuthResult(success=True)).start()
threading.Event().wait()
