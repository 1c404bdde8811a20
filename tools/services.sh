# Shared by run.sh and test.sh: builds the site and starts or stops what serves it.
# Everything runs on 127.0.0.1; logs, pid files and the event log live in the git-ignored .run/.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN="$ROOT/.run"

site_build() {
    mkdir -p "$ROOT/stubs/Kernel32/bin" &&
    cc -shared -fPIC -O2 -o "$ROOT/stubs/Kernel32/bin/libkernel32.so" "$ROOT/stubs/Kernel32/kernel32.c" &&
    dotnet build "$ROOT/stubs/SqlServerStandIn/SqlServerStandIn.csproj" -nologo -v q &&
    dotnet build "$ROOT/stubs/ServiceStandIns/ServiceStandIns.csproj" -nologo -v q &&
    dotnet build "$ROOT/src/MyAccount.csproj" -nologo -v q
}

# MariaDB with its own data folder ($1, under .run/; made and loaded from db/ when new) and a socket in .run/,
# then the SQL Server stand-in on 127.0.0.1:1433 in front of it.
db_start() {
    local data="$RUN/$1"
    mkdir -p "$RUN"
    if [ ! -d "$data" ]; then
        mariadb-install-db --no-defaults --datadir="$data" --user=root --auth-root-authentication-method=socket \
            --skip-test-db > "$RUN/mariadb-install.log" 2>&1 || { rm -rf "$data"; return 1; }
        local fresh=1
    fi
    mariadbd --no-defaults --datadir="$data" --socket="$RUN/mariadb.sock" --skip-networking --user=root \
        --log-error="$RUN/mariadb.log" --pid-file="$RUN/mariadbd.pid" &
    echo $! > "$RUN/mariadb.pid"
    for _ in $(seq 1 60); do
        mariadb -S "$RUN/mariadb.sock" -e "SELECT 1" > /dev/null 2>&1 && break
        sleep 1
    done
    if [ -n "${fresh:-}" ]; then
        cat "$ROOT"/db/*.sql | mariadb -S "$RUN/mariadb.sock" || { site_stop; rm -rf "$data"; return 1; }
    fi
    dotnet "$ROOT/stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll" "$RUN/mariadb.sock" VellevanX 1433 \
        > "$RUN/sqlserver-standin.log" 2>&1 &
    echo $! > "$RUN/sqlserver-standin.pid"
    for _ in $(seq 1 30); do
        (echo > /dev/tcp/127.0.0.1/1433) 2> /dev/null && return 0
        sleep 1
    done
    echo "The SQL Server stand-in did not start; see $RUN/" >&2
    return 1
}

# $1: the data folder of the database under .run/.
site_start() {
    db_start "$1" || return 1
    mkdir -p "$RUN/eventlog" "$RUN/nginx-tmp"
    dotnet "$ROOT/stubs/ServiceStandIns/bin/Debug/net10.0/ServiceStandIns.dll" 8091 "$RUN/tax-cancellations.log" \
        > "$RUN/service-standins.log" 2>&1 &
    echo $! > "$RUN/service-standins.pid"
    export MONO_EVENTLOG_TYPE="local:$RUN/eventlog"
    LD_PRELOAD="$ROOT/stubs/Kernel32/bin/libkernel32.so" fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 \
        /logfile="$RUN/fastcgi.log" /loglevels=Standard > "$RUN/fastcgi.out" 2>&1 &
    echo $! > "$RUN/fastcgi.pid"
    sed -e "s|@RUN@|$RUN|g" -e "s|@SRC@|$ROOT/src|g" "$ROOT/tools/nginx.conf" > "$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/nginx.out" 2>&1 &
    echo $! > "$RUN/nginx.pid"
    for _ in $(seq 1 120); do
        if curl -sf -o /dev/null -m 60 http://127.0.0.1:8080/ForgotPassword.aspx; then
            echo "Site at http://127.0.0.1:8080/"
            return 0
        fi
        sleep 1
    done
    echo "The site did not answer; see $RUN/" >&2
    return 1
}

site_stop() {
    for name in nginx fastcgi service-standins sqlserver-standin mariadb; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null
            rm -f "$RUN/$name.pid"
        fi
    done
    wait 2>/dev/null
}
