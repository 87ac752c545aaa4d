# SMTP server for the e-mail validation tests (.ci/setup.d/email.sh): accepts the one mailbox
# valid@emailcheck.net and rejects every other recipient at RCPT; a few mailboxes get the replies of a
# full, greylisting or blocking server.
import asyncio
from aiosmtpd.controller import Controller

REPLIES = {
    "valid@emailcheck.net": "250 OK",
    "full@emailcheck.net": "452 4.2.2 Mailbox full, over quota",
    "grey@emailcheck.net": "450 4.7.1 Greylisted, please try again later",
    "blocked@emailcheck.net": "554 5.7.1 Sender blocked by policy",
}


class Handler:
    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        reply = REPLIES.get(address.lower(), "550 5.1.1 <%s>: Recipient address rejected: User unknown" % address)
        if reply.startswith("250"):
            envelope.rcpt_tos.append(address)
        return reply

    async def handle_DATA(self, server, session, envelope):
        return "250 Message accepted"


if __name__ == "__main__":
    controller = Controller(Handler(), hostname="127.0.0.1", port=2526)
    controller.start()
    asyncio.new_event_loop().run_forever()
