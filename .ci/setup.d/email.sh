#!/usr/bin/env bash
# E-mail validation library (031): the servers its tests reach on loopback.
#   DNS (dnsmasq) on 127.0.0.1:5353: emailcheck.net with MX localhost and A 127.0.0.1, aonly.net with an A
#   record only; other names under .net and .com get no answer (NXDOMAIN)
#   SMTP (python3-aiosmtpd, .ci/email_smtp.py) on 127.0.0.1:2526: accepts valid@emailcheck.net, rejects
#   other recipients at RCPT (full@, grey@, blocked@ get quota, greylisting and blocking replies)
# Idempotent: installs what is missing, starts what is not running.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
here="$(cd "$(dirname "$0")/../.." && pwd)"

need=""
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need="$need python3-aiosmtpd"
[ -x /usr/sbin/dnsmasq ] || need="$need dnsmasq-base"
if [ -n "$need" ]; then
  apt-get install -y -qq $need >/dev/null
fi

up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! { [ -f /var/tmp/email-dnsmasq.pid ] && kill -0 "$(cat /var/tmp/email-dnsmasq.pid)" 2>/dev/null; }; then
  /usr/sbin/dnsmasq --port=5353 --listen-address=127.0.0.1 --bind-interfaces --no-resolv --no-hosts \
    --user=root --pid-file=/var/tmp/email-dnsmasq.pid --local=/net/com/ \
    --mx-host=emailcheck.net,localhost,10 --address=/emailcheck.net/127.0.0.1 --address=/aonly.net/127.0.0.1
fi

if ! up 2526; then
  setsid nohup /usr/bin/python3 "$here/.ci/email_smtp.py" >/var/tmp/email-smtp.log 2>&1 < /dev/null &
fi

for _ in $(seq 1 30); do
  up 2526 && break
  sleep 1
done
