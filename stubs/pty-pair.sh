#!/bin/sh
# Stand-in for the serial device's cable: two linked pseudo-terminals. JalmeTix opens
# /tmp/jalmetix-port; the device end is /tmp/jalmetix-device, where a user types, for example,
#   printf '1-Load  2-Save\r\n' > /tmp/jalmetix-device
#   gkermit -s FILE < /tmp/jalmetix-device > /tmp/jalmetix-device
# Runs until stopped.
exec socat pty,raw,echo=0,link=/tmp/jalmetix-port pty,raw,echo=0,link=/tmp/jalmetix-device
