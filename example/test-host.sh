#!/usr/bin/env bash
# Checks the modules in the example host as a user would, with curl: the second factor on /owa/ and
# /ecp/, sign-out, and the fail modes with the API stand-in stopped.
set -euo pipefail
cd "$(dirname "$0")/.."
jar=$(mktemp)
fail() { echo "FAILED: $1"; tail -n 20 /tmp/security-example/*.log; exit 1; }
get() { curl -s -o /dev/null -w '%{http_code} %{redirect_url}\n' -u 'CORP\alice:pw' "$@"; }

example/start.sh > /dev/null
for app in owa ecp; do
    logoff=$([ $app = owa ] && echo logoff.owa || echo logoff.aspx)
    read -r code prompt < <(get http://127.0.0.1:8080/$app/)
    [[ $code = 302 && $prompt = http://127.0.0.1:8090/prompt/* ]] || fail "$app: no redirect to the prompt ($code $prompt)"
    [[ $(get "http://127.0.0.1:8080/$app/?bO=1") = "302 http://127.0.0.1:8090/prompt/"* ]] || fail "$app: a query string skipped the prompt"
    callback=$(curl -s -o /dev/null -w '%{redirect_url}' "$prompt")
    [[ $callback = http://127.0.0.1:8080/$app/?norroraToken=*\&norroraState=ok ]] || fail "$app: prompt answered $callback"
    [ "$(get -c "$jar" "$callback")" = "302 http://127.0.0.1:8080/$app/" ] || fail "$app: callback did not redirect back"
    grep -q norroraExchange "$jar" || fail "$app: callback set no cookie"
    [ "$(get -b "$jar" http://127.0.0.1:8080/$app/)" = "200 " ] || fail "$app: cookie not accepted"
    [[ $(curl -s -D - -o /dev/null -b "$jar" -u 'CORP\alice:pw' http://127.0.0.1:8080/$app/$logoff) = *'norroraExchange=; path=/; expires='* ]] || fail "$app: sign-out kept the cookie"
    echo "$app: second factor and sign-out work"
done
[[ $(curl -s -u 'CORP\alice:pw' 'http://127.0.0.1:8080/owa/?norroraState=cancel') = *'Error ID'* ]] || fail "cancel showed no error page"
[ "$(get -H 'X-Requested-With: XMLHttpRequest' http://127.0.0.1:8080/owa/)" = "403 " ] || fail "XHR request was not blocked"

NO_API=1 example/start.sh > /dev/null
[[ $(curl -s -D - -o /dev/null -u 'CORP\alice:pw' http://127.0.0.1:8080/owa/) = *'Set-Cookie: norroraExchange='[^\;]* ]] || fail "bypass did not let the user in"
FAILMODE=deny NO_API=1 example/start.sh > /dev/null
[[ $(curl -s -u 'CORP\alice:pw' http://127.0.0.1:8080/owa/) = *'Error ID'* ]] || fail "deny did not show the error page"
echo "fail modes work"
for p in /tmp/security-example/*.pid; do kill "$(cat $p)" && rm -f $p; done
