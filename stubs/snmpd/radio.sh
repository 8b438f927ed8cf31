#!/bin/bash
# Stand-in for the radios' own SNMP objects: an snmpd pass_persist handler (see snmpd.conf) that
# answers GET and SET for the OIDs in radio.values. Each snmpd start begins with those values; a
# SET changes them for as long as that snmpd runs. Lines matching no command (snmpd sends an empty
# one after each SET) are skipped.
declare -A type value
while read -r oid t v; do
	[ -n "$oid" ] && [ "${oid:0:1}" != "#" ] && type[$oid]=$t value[$oid]=$v
done < "$(dirname "$0")/radio.values"

while read -r command; do
	case $command in
	PING) echo PONG ;;
	get)
		read -r oid
		if [ -n "${type[$oid]}" ]; then printf '%s\n%s\n%s\n' "$oid" "${type[$oid]}" "${value[$oid]}"; else echo NONE; fi ;;
	getnext) read -r oid; echo NONE ;;
	set)
		read -r oid
		read -r t v
		[ "$t" = string ] && v=${v#\"} && v=${v%\"}
		if [ -z "${type[$oid]}" ]; then echo not-writable
		elif [ "$t" != "${type[$oid]}" ]; then echo wrong-type
		else value[$oid]=$v; echo DONE; fi ;;
	esac
done
