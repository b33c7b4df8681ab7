#!/usr/bin/env bash
# Starts the example host: the API stand-in on 127.0.0.1:8090, Mono's FastCGI server with the
# modules at /owa and /ecp, and nginx on 127.0.0.1:8080. FAILMODE (bypass or deny, default bypass)
# sets the modules' fail mode; NO_API=1 leaves the API stand-in stopped.
set -euo pipefail
cd "$(dirname "$0")/.."
run=/tmp/security-example
up() { (echo > /dev/tcp/127.0.0.1/$1) 2> /dev/null; }
for p in $run/*.pid; do [ -f $p ] && kill "$(cat $p)" || true; done
for i in {1..150}; do up 8080 || up 8090 || up 9000 || break; sleep 0.2; done
rm -rf $run && mkdir -p $run
dotnet build Security.sln -nologo -v q
mkdir -p example/app/bin && cp Norrora.OWA/bin/Debug/net48/*.dll example/app/bin/

export MONO_REGISTRY_PATH=$run/registry
export DIRECTORY_ACCOUNTS_FILE=$PWD/stubs/System.DirectoryServices.AccountManagement/directory.xml
export WMI_INSTANCES_FILE=$PWD/stubs/System.Management/instances.xml
csharp -e "var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Norrora\\OWA\");
k.SetValue(\"SystemToken\", \"TOKEN\"); k.SetValue(\"SecretKey\", \"KEY\");
k.SetValue(\"NorroraApiServer\", \"http://127.0.0.1:8090\"); k.SetValue(\"FailMode\", \"${FAILMODE:-bypass}\");
k.SetValue(\"Modules\", \"owa,ecp\"); k.SetValue(\"DebugRequests\", \"true\");
k.SetValue(\"logConfigurationFile\", \"$PWD/example/log4net.config\"); k.Close();"
mono InstallTools/bin/Debug/net48/InstallTools.exe secretSessionKey -o generate -r 'SOFTWARE\Norrora\OWA' -n secretSessionKey

if [ "${NO_API:-}" != 1 ]; then
    nohup mono stubs/NorroraApi/bin/Debug/net48/NorroraApi.exe 8090 TOKEN KEY > $run/api.log 2>&1 &
    echo $! > $run/api.pid
fi
nohup fastcgi-mono-server4 --applications=/owa:$PWD/example/app,/ecp:$PWD/example/app --socket=tcp:127.0.0.1:9000 > $run/host.log 2>&1 &
echo $! > $run/host.pid
nginx -c "$PWD/example/nginx.conf"
for i in {1..150}; do up 8080 && up 9000 && { [ "${NO_API:-}" = 1 ] || up 8090; } && break; sleep 0.2; done
echo "Started: http://127.0.0.1:8080/owa/ and http://127.0.0.1:8080/ecp/ (logs in $run)"
