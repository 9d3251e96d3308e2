#!/bin/sh
# Stand-in for the shop's POS printer on the serial line (a device that can't be had here).
#   pos-printer.sh line PORT PRINTER   a socat pty pair: PORT is the path set as SERIAL_PORT in
#                                      setting.ini, PRINTER is the POS's end of the line
#   pos-printer.sh print PRINTER FILE  sends the receipt FILE (UTF-8 text) down the line as
#                                      EUC-KR bytes, as the POS prints it
case "$1" in
line)  exec socat pty,raw,echo=0,link="$2" pty,raw,echo=0,link="$3" ;;
print) iconv -f UTF-8 -t EUC-KR "$3" > "$2" ;;
*)     echo "usage: $0 line PORT PRINTER | print PRINTER FILE" >&2; exit 2 ;;
esac
