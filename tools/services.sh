# Shared by run.sh and test.sh: builds the site and starts or stops what serves it.
# Everything runs on 127.0.0.1; logs, pid files and the event log live in the git-ignored .run/.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN="$ROOT/.run"

site_build() {
    dotnet build "$ROOT/src/MyAccount.csproj" -nologo -v q
}

site_start() {
    mkdir -p "$RUN/eventlog" "$RUN/nginx-tmp"
    export MONO_EVENTLOG_TYPE="local:$RUN/eventlog"
    fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 \
        /logfile="$RUN/fastcgi.log" /loglevels=Standard > "$RUN/fastcgi.out" 2>&1 &
    echo $! > "$RUN/fastcgi.pid"
    sed -e "s|@RUN@|$RUN|g" -e "s|@SRC@|$ROOT/src|g" "$ROOT/tools/nginx.conf" > "$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/nginx.out" 2>&1 &
    echo $! > "$RUN/nginx.pid"
    for _ in $(seq 1 120); do
        if curl -s -o /dev/null -m 60 http://127.0.0.1:8080/ForgotPassword.aspx; then
            echo "Site at http://127.0.0.1:8080/"
            return 0
        fi
        sleep 1
    done
    echo "The site did not answer; see $RUN/" >&2
    return 1
}

site_stop() {
    for name in nginx fastcgi; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null
            rm -f "$RUN/$name.pid"
        fi
    done
    wait 2>/dev/null
}
