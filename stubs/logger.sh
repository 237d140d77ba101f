#!/usr/bin/env bash
# Stand-in for the logging program (another program, not rebuilt here).
# Sends one RadioInfo packet, built from its NAME=value arguments, to the console's logger port on 127.0.0.1.
# Frequencies are in 10 Hz units (1420000 = 14.200 MHz). Example:
#   bash stubs/logger.sh TXFreq=710000 Antenna=2 RadioNr=1 EZIPPort=12060
app=N1MM RadioNr=1 ActiveRadioNr=1 Freq=1420000 TXFreq= Antenna=0 IsTransmitting=False
AuxAntSelected=-1 AuxAntSelectedName= EZIPPort=12060
for arg in "$@"; do declare "$arg"; done
TXFreq=${TXFreq:-$Freq}

printf '<?xml version="1.0" encoding="utf-8"?>
<RadioInfo>
  <app>%s</app>
  <StationName>%s</StationName>
  <RadioNr>%s</RadioNr>
  <Freq>%s</Freq>
  <TXFreq>%s</TXFreq>
  <Antenna>%s</Antenna>
  <ActiveRadioNr>%s</ActiveRadioNr>
  <IsTransmitting>%s</IsTransmitting>
  <AuxAntSelected>%s</AuxAntSelected>
  <AuxAntSelectedName>%s</AuxAntSelectedName>
</RadioInfo>
' "$app" "$(hostname)" "$RadioNr" "$Freq" "$TXFreq" "$Antenna" "$ActiveRadioNr" "$IsTransmitting" \
  "$AuxAntSelected" "$AuxAntSelectedName" |
  dd bs=65000 iflag=fullblock status=none > "/dev/udp/127.0.0.1/$EZIPPort"  # one datagram
