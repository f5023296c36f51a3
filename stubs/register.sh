#!/bin/sh
# Registers the browser and mail-client stand-ins as Windows registers a default browser and mail
# client: in HKEY_CLASSES_ROOT, which Mono keeps as files (/etc/mono/registry as root). The program
# lower-cases the registered command, so the stand-ins are linked from a lower-case folder.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=/tmp/zalbelor-stand-ins
mkdir -p $dir
ln -sf "$here/browser.exe" $dir/browser.exe
ln -sf "$here/mailclient.exe" $dir/mailclient.exe
# Mono's registry saves a changed key from a timer, and the C# shell can die on that timer as it
# exits (a fatal ThreadAbortException), so a failed registration is tried again, a moment later:
# once, three tries in a row failed.
register() {
  csharp -e "
Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"HTTP\shell\open\command\").SetValue(null, \"\\\"$dir/browser.exe\\\" -nomerge \\\"%1\\\"\");
Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"mailto\shell\open\command\").SetValue(null, \"\\\"$dir/mailclient.exe\\\" \\\"%1\\\"\");
"
}
for try in 1 2 3 4; do
  register 2>/dev/null && exit 0
  sleep 1
done
register
