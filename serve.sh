#!/usr/bin/env bash
# Builds src/ and serves it on http://127.0.0.1:${1:-8080}/Search.aspx: nginx in front of Mono's FastCGI
# server, searching the sample workspace in stubs/sharepoint unless SHAREPOINT_ROOT says otherwise.
# Stops both servers when it ends.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
dotnet build "$here/src"
export SHAREPOINT_ROOT=${SHAREPOINT_ROOT:-$here/stubs/sharepoint}

fastcgi=$((port + 1))
while (echo > /dev/tcp/127.0.0.1/$fastcgi) 2>/dev/null; do
	fastcgi=$((fastcgi + 1))
done
tmp=$(mktemp -d)
pids=""
trap 'kill $pids 2>/dev/null; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM

cat > "$tmp/nginx.conf" <<CONF
daemon off;
pid $tmp/nginx.pid;
error_log $tmp/error.log;
events {}
http {
	access_log off;
	client_body_temp_path $tmp/body;
	fastcgi_temp_path $tmp/fastcgi;
	proxy_temp_path $tmp/proxy;
	server {
		listen 127.0.0.1:$port;
		root $here/src;
		location / {
			fastcgi_pass 127.0.0.1:$fastcgi;
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$here/src" /socket=tcp:127.0.0.1:$fastcgi &
pids="$!"
nginx -c "$tmp/nginx.conf" &
pids="$pids $!"
echo "Serving http://127.0.0.1:$port/Search.aspx"
wait
