#!/bin/bash
# Builds AddParserSection, runs it on a fresh stand-in ASP.NET install
# (stubs/aspnet.sh) as the README's start does, and checks what it prints
# and what it leaves in machine.config.
cd "$(dirname "$0")/.."
dotnet build -v q -nologo >/dev/null || { echo "build failed"; exit 1; }
dir=$(mktemp -d)
trap 'rm -rf "$dir"' EXIT
stubs/aspnet.sh "$dir"
config="$dir/aspnet/CONFIG/machine.config"
usage='AddParserSection [-u (uninstall)]'
notfound="Can't fine machine.config file. Make sure ASP.NET is installed."
section='<section name="SpeechStyleSheet" type="Microsoft.Web.UI.SpeechControls.StyleSheetConfigurationHandler, Microsoft.Web.UI.SpeechControls, Version=1.0.3200.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" />'
passed=0 failed=0

# run ARGS...: runs the tool; its output goes to $out, its exit status to $status,
# the file as it was before to $dir/before
run() {
	cp "$config" "$dir/before"
	out=$(MONO_IOMAP=all MONO_REGISTRY_PATH="$dir/registry" mono bin/Debug/net48/AddParserSection.exe "$@")
	status=$?
}
check() {
	if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1 (printed: $out)"; fi
}
unchanged() { cmp -s "$config" "$dir/before"; }
has_section() { sed -n '/<configSections>/,/<\/configSections>/p' "$config" | grep -qF "$section"; }

# install adds the section; a second run changes nothing
run
check "install adds the section" '[ -z "$out" ] && [ $status -eq 0 ] && has_section'
run
check "second install leaves the file" '[ -z "$out" ] && unchanged && has_section'

# uninstall removes it; /u without it changes nothing
run -u
check "-u removes the section" '[ -z "$out" ] && ! grep -q SpeechStyleSheet "$config"'
run /u
check "/u without the section leaves the file" '[ -z "$out" ] && unchanged'

# usage
run -x
check "wrong argument prints usage" '[ "$out" == "$usage" ] && [ $status -ne 0 ] && unchanged'
run -u /u
check "two arguments print usage" '[ "$out" == "$usage" ] && [ $status -ne 0 ] && unchanged'

# machine.config not found
chmod 444 "$config"
run
check "read-only machine.config is refused" '[ "$out" == "$notfound" ] && [ $status -ne 0 ] && unchanged'
chmod 644 "$config"
rootver="$dir/registry/LocalMachine/software/microsoft/asp.net/values.xml"
cp "$rootver" "$dir/values.xml"
sed -i 's/1\.1\.4322\.0/2.0.50727.0/' "$rootver"
run
check "RootVer without a version subkey is not found" '[ "$out" == "$notfound" ] && unchanged'
cp "$dir/values.xml" "$rootver"

# not a machine.config
echo '<configuration />' > "$config"
run
check "file without configSections is an error" '[ "$out" == "Error processing file $dir/aspnet\\CONFIG\\machine.config: File doesn'"'"'t seem to be a valid machine.config" ] && [ $status -ne 0 ] && unchanged'

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
