#!/usr/bin/python3
"""Stand-in for the SMTP server that EmailService sends through.

Speaks SMTP over implicit TLS (as MailKit's Connect(host, port, useSsl: true) expects) and asks for
AUTH with the one user and password it is started with; each message it accepts is stored as a
.eml file in the mail folder.

usage: server.py PORT CERT KEY MAIL_FOLDER USER PASSWORD
"""
import asyncio, os, ssl, sys, time, uuid
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

PORT, CERT, KEY, FOLDER, USER, PASSWORD = sys.argv[1:7]


class Handler:
    async def handle_DATA(self, server, session, envelope):
        name = f"{time.strftime('%Y%m%dT%H%M%S')}-{uuid.uuid4().hex[:8]}.eml"
        with open(os.path.join(FOLDER, name + ".tmp"), "wb") as f:
            f.write(envelope.original_content or envelope.content)
        os.replace(os.path.join(FOLDER, name + ".tmp"), os.path.join(FOLDER, name))
        return "250 Message accepted for delivery"


def authenticate(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and auth_data.login.decode() == USER and auth_data.password.decode() == PASSWORD
    return AuthResult(success=ok)


if __name__ == "__main__":
    os.makedirs(FOLDER, exist_ok=True)
    context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
    context.load_cert_chain(CERT, KEY)
    controller = Controller(Handler(), hostname="127.0.0.1", port=int(PORT), ssl_context=context,
                            authenticator=authenticate, auth_required=True, auth_require_tls=False,
                            server_hostname="localhost")
    controller.start()
    try:
        asyncio.get_event_loop().run_forever()
    except KeyboardInterrupt:
        controller.stop()
