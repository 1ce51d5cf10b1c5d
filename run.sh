#!/usr/bin/env bash
# Starts the stand-in server (stubs/StandIn) on https://localhost:5001, then the service on
# http://localhost:5000; with "test", runs the tests instead of the service. Stops the stand-in
# at the end.
set -e
cd "$(dirname "$0")"
# Exits 4 on Linux: only OpenSSL trusts the certificate, through SSL_CERT_DIR below.
dotnet dev-certs https --trust > /dev/null || true
export SSL_CERT_DIR="$HOME/.aspnet/dev-certs/trust:/usr/lib/ssl/certs"
dotnet build stubs/StandIn > /dev/null
(cd stubs/StandIn && exec dotnet bin/Debug/net10.0/StandIn.dll) &
STANDIN=$!
trap 'kill $STANDIN 2> /dev/null' EXIT
until curl -skf https://localhost:5001/hc/ping > /dev/null; do
    kill -0 $STANDIN
    sleep 1
done
if [ "$1" = test ]; then
    dotnet test tests/ShareService.Tests
else
    cd src && dotnet run
fi
