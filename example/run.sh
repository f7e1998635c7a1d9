#!/bin/bash
# Starts the replacement server on 127.0.0.1:${PORT:-5080} in the background, runs the app on it (near Kraków unless IXRETIX_GPS is set), then stops the server.
cd "$(dirname "$0")/.." || exit 1
port=${PORT:-5080}
build=$(dotnet build stubs/Server -nologo 2>&1 && dotnet build example -nologo 2>&1) || { echo "$build"; exit 1; }
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$port" > /dev/null &
server=$!
trap 'kill $server' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2> /dev/null; do sleep 0.2; done
IXRETIX_SERVER=http://127.0.0.1:$port IXRETIX_GPS=${IXRETIX_GPS-50.06,19.94} dotnet example/bin/Debug/net10.0/Example.dll
