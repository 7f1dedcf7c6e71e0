#!/usr/bin/env python3
# Placeholder writer for the missing XACT music files: writes Audio.xgs, Music Wave Bank.xwb and
# Music Bank.xsb next to this script, silent, in the layout MonoGame 3.8.3's XACT reader reads.
#
# No XACT tool exists here and MGCB has no XACT importer. Every cue is a complex sound with one
# clip whose only event is a volume event at the cue's length: the clip counts as playing until
# that event fires, then stops, so the cue ends by itself without playing any wave. (MonoGame
# DesktopGL cannot play a wave from a streaming wave bank, which is how the game opens this one.)
# The wave bank still holds one short silent 16-bit PCM wave. Output is the same on every run.
import os
import struct

# Categories in index order; (name, visibility flags: 1 = background music, 2 = public).
CATEGORIES = [("Default", 2), ("Music", 3)]
# Cues in order: (name, category index, length in milliseconds).
CUES = [
    ("SplashMusic", 1, 3000),
    ("GameMusic", 1, 3000),
    ("Level Complete", 1, 2000),
    ("EndStupid", 1, 3000),
    ("Final Extro", 0, 3000),
]
WAVE_BANK_NAME = "Music Wave Bank"
SOUND_BANK_NAME = "Music Bank"
WAVE_RATE = 8000
WAVE_SAMPLES = 800          # 0.1 s of 16-bit mono silence
VOLUME_0DB = 0xB4           # MonoGame's byte for 0 dB
NONE = 0xFFFFFFFF           # offset of a table the file does not have


def name64(Name):
    return Name.encode("ascii").ljust(64, b"\0")


def make_xgs():
    names = b"".join(n.encode("ascii") + b"\0" for n, _ in CATEGORIES)
    header_size = 77
    cats_offset = header_size
    names_offset = cats_offset + 10 * len(CATEGORIES)
    end = names_offset + len(names)
    out = struct.pack("<IHHHIIB", 0x46534758, 0, 42, 0, 0, 0, 1)   # 'XGSF', format 42
    out += struct.pack("<7H", len(CATEGORIES), 0, 0, 0, 0, 0, 0)    # no variables, RPCs or DSP
    out += struct.pack("<11I", cats_offset, end, NONE, NONE, NONE, NONE,
                       names_offset, end, NONE, NONE, NONE)
    for _, visibility in CATEGORIES:
        # no instance limit (0xFF), no fades, 0 dB
        out += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, VOLUME_0DB, visibility)
    out += names
    assert len(out) == end
    return out


def make_xwb():
    data = bytes(WAVE_SAMPLES * 2)
    # MiniWaveFormat: PCM (2 bits), 1 channel (3), rate (18), block align 2 (8), 16-bit (1)
    fmt = 0 | (1 << 2) | (WAVE_RATE << 5) | (2 << 23) | (1 << 31)
    bank_offset = 52
    meta_offset = bank_offset + 96
    data_offset = meta_offset + 24
    out = b"WBND" + struct.pack("<II", 43, 42)
    out += struct.pack("<10I", bank_offset, 96, meta_offset, 24, 0, 0, 0, 0, data_offset, len(data))
    # streaming bank, 1 entry, 24-byte entry metadata, no entry names, 4-byte alignment
    out += struct.pack("<II", 1, 1) + name64(WAVE_BANK_NAME) + struct.pack("<IIIIQ", 24, 0, 4, 0, 0)
    out += struct.pack("<6I", WAVE_SAMPLES << 4, fmt, 0, len(data), 0, 0)
    out += data
    return out


def make_xsb():
    names = b"".join(n.encode("ascii") + b"\0" for n, _, _ in CUES)
    header_size = 74 + 64
    banks_offset = header_size
    cues_offset = banks_offset + 64
    names_offset = cues_offset + 5 * len(CUES)
    sounds_offset = names_offset + len(names)
    sound_size = 10 + 9 + 23
    out = struct.pack("<IHHHIIB", 0x4B424453, 0, 43, 0, 0, 0, 1)   # 'SDBK', format 43
    out += struct.pack("<HHHHBHHH", len(CUES), 0, 0, len(CUES), 1, len(CUES), len(names), 0)
    out += struct.pack("<10I", cues_offset, NONE, names_offset, NONE, NONE, NONE,
                       banks_offset, NONE, NONE, sounds_offset)
    out += name64(SOUND_BANK_NAME)
    out += name64(WAVE_BANK_NAME)
    for i in range(len(CUES)):
        out += struct.pack("<BI", 0, sounds_offset + i * sound_size)   # simple cue -> its sound
    out += names
    for i, (_, category, length) in enumerate(CUES):
        events_offset = sounds_offset + i * sound_size + 19
        # complex sound: category, 0 dB, no pitch/priority/filter, one clip
        out += struct.pack("<BHBhBHB", 1, category, VOLUME_0DB, 0, 0, 0, 1)
        out += struct.pack("<BIHH", VOLUME_0DB, events_offset, 0, 0)
        # one event: volume event (id 8) at the cue's length, setting 0 dB
        out += struct.pack("<BIH", 1, 8 | (length << 5), 0)
        out += struct.pack("<HBf", 0, 0, 0.0) + bytes(9)
    assert len(out) == sounds_offset + len(CUES) * sound_size
    return out


here = os.path.dirname(os.path.abspath(__file__))
for name, data in (("Audio.xgs", make_xgs()), ("Music Wave Bank.xwb", make_xwb()),
                   ("Music Bank.xsb", make_xsb())):
    with open(os.path.join(here, name), "wb") as f:
        f.write(data)
