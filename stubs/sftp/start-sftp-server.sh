#!/usr/bin/env bash
# Stand-in for the maker's upload server (the SFTP server ZipHandler uploads logs, traces, fault
# codes and upgrade records to): Debian's OpenSSH sshd on 127.0.0.1/::1 port 2222, SFTP only
# (internal-sftp), user dorlavio with password dorlavio (ZipHandler's defaults, App.config).
# The user is chrooted to the server's folder, so the program's remote paths ("/filer/Users/...",
# "/filer/Upgrade Logs") land under it: $DORLAVIO_SFTP (default /srv/dorlavio-sftp; it and its
# parents must be root's and not writable by others). Host keys, config and pid file are kept in
# $DORLAVIO_SFTP-state. Run as root. A second start leaves a running server as it is.
# Usage: start-sftp-server.sh [stop]
set -euo pipefail
root="${DORLAVIO_SFTP:-/srv/dorlavio-sftp}"
state="$root-state"
port=2222
user=dorlavio
password=dorlavio
pidfile="$state/sshd.pid"

running() { [ -f "$pidfile" ] && [ "$(cat "/proc/$(cat "$pidfile")/comm" 2>/dev/null)" = sshd ]; }

if [ "${1:-}" = stop ]; then
    if running; then
        kill "$(cat "$pidfile")"
        rm -f "$pidfile"
    fi
    exit 0
fi

if running; then
    echo "SFTP server already running on localhost:$port, files in $root"
    exit 0
fi

id "$user" >/dev/null 2>&1 || useradd --system --home-dir / --no-create-home --shell /usr/sbin/nologin "$user"
echo "$user:$password" | chpasswd

mkdir -p "$root/filer" "$state" /run/sshd
chown root:root "$root"
chmod 755 "$root"
chown "$user:" "$root/filer"
chmod 700 "$state"
[ -f "$state/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N "" -f "$state/ssh_host_ed25519_key"
[ -f "$state/ssh_host_rsa_key" ] || ssh-keygen -q -t rsa -b 3072 -N "" -f "$state/ssh_host_rsa_key"

cat >"$state/sshd_config" <<EOF
Port $port
ListenAddress 127.0.0.1
ListenAddress ::1
HostKey $state/ssh_host_ed25519_key
HostKey $state/ssh_host_rsa_key
PidFile $pidfile
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication no
PermitRootLogin no
AllowUsers $user
AuthorizedKeysFile none
AllowTcpForwarding no
X11Forwarding no
Subsystem sftp internal-sftp
ForceCommand internal-sftp
ChrootDirectory $root
EOF

/usr/sbin/sshd -f "$state/sshd_config" -E "$state/sshd.log"
for _ in $(seq 50); do
    if running && (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
        echo "SFTP server on localhost:$port (user $user), files in $root"
        exit 0
    fi
    sleep 0.1
done
echo "SFTP server did not start, see $state/sshd.log" >&2
exit 1
