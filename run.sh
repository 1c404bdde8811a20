#!/usr/bin/env bash
# Builds the site if needed and serves it at http://127.0.0.1:8080/ until Ctrl-C or TERM.
set -e
. "$(dirname "$0")/tools/services.sh"
site_build
trap site_stop EXIT
trap 'exit 0' INT TERM
site_start mariadb
wait
