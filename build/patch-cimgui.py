#!/usr/bin/env python3
"""Patches ImGui.NET's native libcimgui.so in place so that it loads on glibc older than 2.38.

The package's library asks glibc 2.38 for two functions only: fmodf (which older glibc has under an
older version) and C23's sscanf (which older glibc has as C99's, that reads the same formats but
for binary numbers). The patch marks the two GLIBC_2.38 needs weak, looks those two symbols up
without a version, and names C99's sscanf. On glibc 2.38 and later the library works as before;
patching it again changes nothing. Directory.Build.targets runs it on each build's copy.
Usage: patch-cimgui.py LIBRARY
"""
import struct
import sys

SHT_DYNSYM, SHT_GNU_VERNEED, SHT_GNU_VERSYM = 11, 0x6FFFFFFE, 0x6FFFFFFF
VER_FLG_WEAK, VER_NDX_GLOBAL = 2, 1

path = sys.argv[1]
with open(path, "rb") as f:
    data = bytearray(f.read())

section_offset, = struct.unpack_from("<Q", data, 0x28)
section_count, = struct.unpack_from("<H", data, 0x3C)
# Each: name, type, flags, address, offset, size, link, info, align, entry size.
sections = [struct.unpack_from("<IIQQQQIIQQ", data, section_offset + i * 64) for i in range(section_count)]
dynsym = next(s for s in sections if s[1] == SHT_DYNSYM)
versym = next(s for s in sections if s[1] == SHT_GNU_VERSYM)
verneed = next(s for s in sections if s[1] == SHT_GNU_VERNEED)
strings = sections[dynsym[6]][4]


def string_at(offset):
    start = strings + offset
    return bytes(data[start:data.index(0, start)])


new_versions = set()
need = verneed[4]
while True:
    _, count, _, aux_offset, next_need = struct.unpack_from("<HHIII", data, need)
    aux = need + aux_offset
    for _ in range(count):
        _, flags, index, name, next_aux = struct.unpack_from("<IHHII", data, aux)
        if string_at(name) == b"GLIBC_2.38":
            struct.pack_into("<H", data, aux + 4, flags | VER_FLG_WEAK)
            new_versions.add(index & 0x7FFF)
        aux += next_aux
    if not next_need:
        break
    need += next_need

for i in range(dynsym[5] // 24):
    if struct.unpack_from("<H", data, versym[4] + i * 2)[0] & 0x7FFF in new_versions:
        struct.pack_into("<H", data, versym[4] + i * 2, VER_NDX_GLOBAL)
        name, = struct.unpack_from("<I", data, dynsym[4] + i * 24)
        if string_at(name) == b"__isoc23_sscanf":
            data[strings + name:strings + name + 15] = b"__isoc99_sscanf"

with open(path, "wb") as f:
    f.write(data)
