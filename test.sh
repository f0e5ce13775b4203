#!/bin/bash
# Installe Mono s'il manque, construit la bibliothèque, les remplaçants (stubs/), l'exemple et les tests, puis lance les tests.
set -eo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mono-devel libmono-system-windows-forms4.0-cil >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil
fi
dotnet build tests/LotasBase.Tests.csproj -nologo -v q
dotnet build example/Exemple.csproj -nologo -v q
paquets=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
mono "$paquets/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/LotasBase.Tests.dll | tee /tmp/lotas-tests.log || code=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/lotas-tests.log \
    | { read total erreurs echecs ignores; echo "$((total - erreurs - echecs - ignores)) passed, $((erreurs + echecs)) failed"; }
exit ${code:-0}
