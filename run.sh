#!/usr/bin/env bash
# Builds DTAUSmacher with the dotnet SDK and runs it, or its tests, under Mono.
#   ./run.sh test                build everything and run the tests
#   ./run.sh start [datei.dtam]  build and start the program, optionally with a procedure file
set -euo pipefail
cd "$(dirname "$0")"

need() {
	# Installs the Debian packages named after the first argument when that command is missing.
	local cmd=$1
	shift
	if ! command -v "$cmd" >/dev/null; then
		local sudo=""
		[ "$(id -u)" = 0 ] || sudo=sudo
		$sudo apt-get update -q
		DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q "$@"
	fi
}

need mono mono-devel
need gcc gcc libc6-dev
out=DTAus/src/bin/Debug/net48
dotnet build tests/Tests.csproj -nologo -v q
dotnet build stubs/mono-webkit/mono-webkit.csproj -nologo -v q -o "$out"
gcc -shared -fPIC -o "$out/libole32.so" stubs/ole32/ole32.c

export MONO_IOMAP=all
case "${1:-test}" in
test)
	# The tests write their files to the Desktop and settings folders of a scratch home.
	HOME=$(mktemp -d)
	export HOME
	mkdir -p "$HOME/Desktop"
	cd tests/bin/Debug/net48
	status=0
	mono xunit.console.exe Tests.dll -noappdomain -xml "$HOME/results.xml" || status=$?
	sed -n 's/.*<assembly .* passed="\([0-9]*\)" failed="\([0-9]*\)".*/tests: \1 passed, \2 failed/p' "$HOME/results.xml"
	exit $status
	;;
start)
	need xvfb-run xvfb xauth
	mkdir -p "$HOME/Desktop"
	# The program reads dates and amounts as German users type them.
	export LANG=de_DE.UTF-8 LC_ALL=de_DE.UTF-8
	# Without an input method, Mono's keyboard code must not open one: it crashes under Xvfb.
	export MONO_WINFORMS_XIM_STYLE=disabled MONO_BROWSER_ENGINE=webkit LD_LIBRARY_PATH="$PWD/$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
	file=${2:+$(realpath "$2")}
	cd "$out"
	if [ -n "${DISPLAY:-}" ]; then
		exec mono DTAUSmacher.exe ${file:+"$file"}
	else
		exec xvfb-run -a mono DTAUSmacher.exe ${file:+"$file"}
	fi
	;;
esac
