#!/usr/bin/env bash
# Builds the site, starts it in the background, runs the tests in tests/, stops it, exits with the tests' status.
. "$(dirname "$0")/tools/services.sh"
site_build || exit 1
trap site_stop EXIT
rm -rf "$RUN/mariadb-test" "$RUN/eventlog"
site_start mariadb-test || exit 1
dotnet test "$ROOT/tests/MyAccount.Tests.csproj" -nologo
