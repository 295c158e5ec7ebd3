#!/usr/bin/env bash
# Builds and starts the contact site on http://127.0.0.1:8080/ (nginx in front of
# fastcgi-mono-server4), with the SMTP stand-in on ports 25 and 587 keeping mail in mail/25 and
# mail/587. --no-smtp leaves the stand-ins out (the tests start their own). Ctrl-C stops it all.
set -eu
cd "$(dirname "$0")"
need=""
for p in mono-runtime mono-devel mono-fastcgi-server4 libmono-microsoft-web-infrastructure1.0-cil nginx python3-aiosmtpd openssl; do
  dpkg-query -W -f='${db:Status-Status}' "$p" 2>/dev/null | grep -qx installed || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
# The failure report goes to smtp.gmail.com: point it at this machine's stand-in.
grep -q 'smtp\.gmail\.com' /etc/hosts || echo '127.0.0.1 smtp.gmail.com' >> /etc/hosts
dotnet build src -nologo -v q
mkdir -p run mail
# Each certificate gets a subject of its own: Mono's store keeps one certificate a subject.
if [ ! -f run/cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost/O=SiteSylaVex $(date +%s%N)" \
    -addext "subjectAltName=DNS:localhost,DNS:smtp.gmail.com" -keyout run/key.pem -out run/cert.pem 2>/dev/null
fi
# Mono checks the stand-in's certificate against its own trust store, which cert-sync makes the
# same as the list it is given: the system's CAs and this certificate.
cat /etc/ssl/certs/ca-certificates.crt run/cert.pem > run/trust.pem
cert-sync --quiet run/trust.pem
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 130' INT TERM
fastcgi-mono-server4 --applications=/:"$PWD/src" --socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
if [ "${1:-}" != --no-smtp ]; then
  /usr/bin/python3 stubs/smtp_server.py 25 mail/25 run/cert.pem run/key.pem &
  /usr/bin/python3 stubs/smtp_server.py 587 mail/587 run/cert.pem run/key.pem &
fi
echo "Site on http://127.0.0.1:8080/"
wait
