#!/bin/bash
# macOS profile for ADLinuxScanner: writes the system profile of this Mac as DRARIRA_Profile.xml
# beside this script; the service renames it to the result file and hands it on.
cd "$(dirname "$0")" || exit 1
/usr/sbin/system_profiler -xml > DRARIRA_Profile.xml
exit $?
