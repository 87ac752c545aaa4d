#!/usr/bin/env bash
# FTP library (048): proftpd (FTP, FTPS via mod_tls, MODE Z via mod_deflate, XCRC via mod_digest) on 127.0.0.1:2121
# (implicit FTPS on 127.0.0.1:9990), a SOCKS4/5 proxy (dante) on 127.0.0.1:1080 and an HTTP CONNECT proxy (tinyproxy)
# on 127.0.0.1:8888. Test user ftptest / ftptest. Idempotent; the servers run in the background.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get install -y -qq proftpd-core proftpd-mod-crypto dante-server tinyproxy openssl >/dev/null
D=/var/lib/ftptest
mkdir -p $D/home /etc/ftptest
id ftptest >/dev/null 2>&1 || useradd -M -d $D/home -s /bin/false ftptest
echo 'ftptest:ftptest' | chpasswd
chown ftptest $D/home
[ -f /etc/ftptest/cert.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 \
  -keyout /etc/ftptest/key.pem -out /etc/ftptest/cert.pem 2>/dev/null
chmod 600 /etc/ftptest/key.pem
conf() { # $1 port, $2 implicit (on/off), $3 pid file
cat <<CONF
ServerType standalone
DefaultServer on
Port $1
DefaultAddress 127.0.0.1
SocketBindTight on
User nobody
Group nogroup
PidFile $3
ScoreboardFile /run/ftptest-$1.score
DelayTable /run/ftptest-$1.delay
UseIPv6 off
RequireValidShell off
AuthOrder mod_auth_unix.c
DefaultRoot ~
Umask 022
AllowOverwrite on
AllowRetrieveRestart on
AllowStoreRestart on
UseReverseDNS off
WtmpLog off
TimesGMT on
PassivePorts 40000 40999
MaxInstances 60
LoadModule mod_tls.c
LoadModule mod_deflate.c
LoadModule mod_digest.c
<IfModule mod_tls.c>
  TLSEngine on
  TLSProtocol TLSv1.2
  TLSRSACertificateFile /etc/ftptest/cert.pem
  TLSRSACertificateKeyFile /etc/ftptest/key.pem
  TLSRequired off
  TLSVerifyClient off
  TLSOptions NoSessionReuseRequired
  TLSLog /var/log/ftptest-tls-$1.log
  $( [ "$2" = on ] && echo "TLSOptions UseImplicitSSL NoSessionReuseRequired" )
</IfModule>
<IfModule mod_deflate.c>
  DeflateEngine on
</IfModule>
<IfModule mod_digest.c>
  DigestEngine on
</IfModule>
<Directory />
  AllowOverwrite on
</Directory>
CONF
}
conf 2121 off /run/ftptest-2121.pid > /etc/ftptest/proftpd.conf
conf 9990 on /run/ftptest-9990.pid > /etc/ftptest/proftpd-implicit.conf
for c in proftpd proftpd-implicit; do
  pidf=$(awk '/^PidFile/{print $2}' /etc/ftptest/$c.conf)
  if [ -f "$pidf" ] && kill -0 "$(cat "$pidf")" 2>/dev/null; then continue; fi
  setsid nohup proftpd -c /etc/ftptest/$c.conf -n >/var/log/ftptest-$c.log 2>&1 &
done
# SOCKS5 proxy (dante) on 127.0.0.1:1080, no authentication, loopback only
cat > /etc/ftptest/danted.conf <<CONF
logoutput: /var/log/ftptest-danted.log
internal: 127.0.0.1 port = 1080
external: 127.0.0.1
socksmethod: none
clientmethod: none
user.privileged: root
user.unprivileged: nobody
client pass { from: 127.0.0.0/8 to: 0.0.0.0/0 }
socks pass { from: 127.0.0.0/8 to: 127.0.0.0/8 command: bind connect bindreply }
CONF
if ! { [ -f /run/ftptest-danted.pid ] && kill -0 "$(cat /run/ftptest-danted.pid)" 2>/dev/null; }; then
  danted -f /etc/ftptest/danted.conf -p /run/ftptest-danted.pid -D
fi
# HTTP CONNECT proxy (tinyproxy) on 127.0.0.1:8888
cat > /etc/ftptest/tinyproxy.conf <<CONF
User nobody
Group nogroup
Port 8888
Listen 127.0.0.1
Timeout 600
MaxClients 50
Allow 127.0.0.1
PidFile "/run/ftptest-tinyproxy.pid"
CONF
if ! { [ -f /run/ftptest-tinyproxy.pid ] && kill -0 "$(cat /run/ftptest-tinyproxy.pid)" 2>/dev/null; }; then
  tinyproxy -c /etc/ftptest/tinyproxy.conf
fi
sleep 1
