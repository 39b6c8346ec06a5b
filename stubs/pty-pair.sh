#!/bin/sh
# Stand-in for the serial device's cable: two linked pseudo-terminals. JalmeTix opens
# /tmp/jalmetix-port; the device end is /tmp/jalmetix-device (the README lists what to send there).
# Runs until stopped.
exec socat pty,raw,echo=0,link=/tmp/jalmetix-port pty,raw,echo=0,link=/tmp/jalmetix-device
