#!/usr/bin/env bash
# Builds the library into bin/, serves this folder with fastcgi-mono-server4 on 127.0.0.1, sends
# two requests of one visitor to Visit.ashx with cgi-fcgi, prints both responses, stops the server.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-devel mono-fastcgi-server4 libfcgi-bin; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

dotnet build ../Cydedex.csproj -c Release -o bin -p:CopyLocalLockFileAssemblies=true >/dev/null
rm -rf App_Data

port=${PORT:-9123}
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:"$port" >server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break
    sleep 0.2
done

# One request as a browser sends it: an old user agent, so that Mono counts cookies as supported.
request() {
    env -i REQUEST_METHOD=GET SCRIPT_NAME=/Visit.ashx SCRIPT_FILENAME="$PWD/Visit.ashx" \
        REQUEST_URI="/Visit.ashx?$1" QUERY_STRING="$1" SERVER_NAME=127.0.0.1 SERVER_PORT=80 \
        SERVER_PROTOCOL=HTTP/1.1 REMOTE_ADDR=127.0.0.1 HTTP_HOST=127.0.0.1 \
        HTTP_USER_AGENT="Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1)" HTTP_COOKIE="$2" \
        cgi-fcgi -bind -connect 127.0.0.1:"$port" | tr -d '\r'
}

first=$(request "name=ann" "")
printf '%s\n\n' "$first"
cookies=$(printf '%s\n' "$first" | sed -n 's/^Set-Cookie: \([^;]*\).*/\1/p' | paste -sd ';' | sed 's/;/; /g')
request "" "$cookies"
