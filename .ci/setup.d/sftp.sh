#!/usr/bin/env bash
# SFTP library (067) and its demos (007, 018): a second sshd with internal-sftp on 127.0.0.1:2222 (password, public key
# and keyboard-interactive) and 127.0.0.1:2223 (keyboard-interactive only), ed25519 host key only; test user
# sftptest / sftptest whose ed25519 key the script makes at /etc/sftptest/id_ed25519 (and in PuTTY form: id_ed25519.ppk,
# and id_ed25519-v2.ppk encrypted with the passphrase sftppass);
# a SOCKS5 proxy (dante) on 127.0.0.1:1081. Idempotent; the servers run in the background.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get install -y -qq openssh-server openssh-client dante-server putty-tools >/dev/null
D=/var/lib/sftptest
E=/etc/sftptest
mkdir -p $D/home $E /run/sshd
id sftptest >/dev/null 2>&1 || useradd -M -d $D/home -s /usr/sbin/nologin sftptest
echo 'sftptest:sftptest' | chpasswd
chown sftptest $D/home
[ -f $E/ssh_host_ed25519_key ] || ssh-keygen -q -t ed25519 -N '' -f $E/ssh_host_ed25519_key
[ -f $E/id_ed25519 ] || ssh-keygen -q -t ed25519 -N '' -C sftptest -f $E/id_ed25519
[ -f $E/id_ed25519.ppk ] || puttygen $E/id_ed25519 -O private -o $E/id_ed25519.ppk
# the same key in PuTTY's version 2 form, encrypted (aes256-cbc) with the passphrase sftppass
echo sftppass > $E/passphrase
[ -f $E/id_ed25519-v2.ppk ] || puttygen $E/id_ed25519 -O private --ppk-param version=2 --new-passphrase $E/passphrase -o $E/id_ed25519-v2.ppk
chmod 644 $E/id_ed25519 $E/id_ed25519.ppk $E/id_ed25519-v2.ppk
mkdir -p $D/keys
cp $E/id_ed25519.pub $D/keys/authorized_keys
chmod 755 $D/keys; chmod 644 $D/keys/authorized_keys
cat > $E/sshd_config <<CONF
ListenAddress 127.0.0.1
Port 2222
Port 2223
HostKey $E/ssh_host_ed25519_key
PidFile /run/sftptest-sshd.pid
AuthorizedKeysFile $D/keys/authorized_keys
PasswordAuthentication yes
PubkeyAuthentication yes
KbdInteractiveAuthentication yes
UsePAM yes
AllowUsers sftptest
MaxStartups 200
MaxAuthTries 20
Subsystem sftp internal-sftp
ForceCommand internal-sftp
AllowTcpForwarding no
X11Forwarding no
Match LocalPort 2223
  AuthenticationMethods keyboard-interactive
CONF
if ! { [ -f /run/sftptest-sshd.pid ] && kill -0 "$(cat /run/sftptest-sshd.pid)" 2>/dev/null; }; then
  /usr/sbin/sshd -f $E/sshd_config -E /var/log/sftptest-sshd.log
fi
# SOCKS5 proxy (dante) on 127.0.0.1:1081, no authentication, loopback only
cat > $E/danted.conf <<CONF
logoutput: /var/log/sftptest-danted.log
internal: 127.0.0.1 port = 1081
external: 127.0.0.1
socksmethod: none
clientmethod: none
user.privileged: root
user.unprivileged: nobody
client pass { from: 127.0.0.0/8 to: 0.0.0.0/0 }
socks pass { from: 127.0.0.0/8 to: 127.0.0.0/8 command: bind connect bindreply }
CONF
if ! { [ -f /run/sftptest-danted.pid ] && kill -0 "$(cat /run/sftptest-danted.pid)" 2>/dev/null; }; then
  danted -f $E/danted.conf -p /run/sftptest-danted.pid -D
fi
sleep 1
