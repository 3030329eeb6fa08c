#!/usr/bin/env bash
# Builds everything and runs the tests inside the lab network namespace under Xvfb. Needs root.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
export IQLAB_STATE=/tmp/iqlab-test/state
stubs/lab.sh start
trap 'stubs/lab.sh stop' EXIT
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
status=0
stubs/lab.sh run xvfb-run -a -s "-screen 0 1280x900x24" mono "$RUNNER" build/tests/IQmanager.Tests.dll \
    -parallel none -noshadow -noappdomain -verbose -xml build/test-results.xml "$@" || status=$?
python3 - build/test-results.xml <<'PY' || true
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %s failed, %s skipped' % (a.get('passed'), a.get('failed'), a.get('skipped')))
PY
exit $status
