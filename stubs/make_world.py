#!/usr/bin/env python3
"""Stand-in for the game, which is what writes Chunks.dat files: writes a small made-up world.

Usage: python3 stubs/make_world.py PATH

Four chunks, (3, 5), (4, 5), (3, 6) and (4, 6), in that order in the directory: bedrock, granite
and dirt under grass (sand in chunk (4, 6)) with an uneven surface between z 2 and 4, and in chunk
(3, 5) a torch, a stone stairs block and a painted planks block standing on the ground.
The format is described in shared/chunks-format.md.
"""
import struct
import sys

AIR, BEDROCK, DIRT, GRANITE, SAND, GRASS = 0, 1, 2, 3, 7, 8
TORCH, STONE_STAIRS, PAINTED_PLANKS = 31, 48, 128
CHUNKS = [(3, 5), (4, 5), (3, 6), (4, 6)]
SPECIAL = {(12, 12): (TORCH, 1), (10, 13): (STONE_STAIRS, 2), (13, 10): (PAINTED_PLANKS, 3)}


def chunk(cx, cy):
    data = bytearray(struct.pack('<IIii', 0xDEADBEEF, 0xFFFFFFFF, cx, cy))
    blocks = bytearray(65536)
    surface = bytearray(1024)
    for x in range(16):
        for y in range(16):
            height = 2 + (cx * 16 + x + 2 * (cy * 16 + y)) // 3 % 3
            column = [BEDROCK, GRANITE] + [DIRT] * (height - 2) + [SAND if (cx, cy) == (4, 6) else GRASS]
            states = [0] * len(column)
            if (cx, cy) == CHUNKS[0] and (x, y) in SPECIAL:
                column.append(SPECIAL[(x, y)][0])
                states.append(SPECIAL[(x, y)][1])
            for z in range(128):
                i = (x * 2048 + y * 128 + z) * 2
                if z < len(column):
                    blocks[i], blocks[i + 1] = column[z], states[z] << 4
                else:
                    blocks[i], blocks[i + 1] = AIR, 15
            j = (x * 16 + y) * 4
            surface[j], surface[j + 1] = len(column) - 1, 8 | (5 << 4)
    return bytes(data + blocks + surface)


def main(path):
    directory = bytearray(65537 * 12)
    body = bytearray()
    for n, (cx, cy) in enumerate(CHUNKS):
        struct.pack_into('<iii', directory, n * 12, cx, cy, len(directory) + len(body))
        body += chunk(cx, cy)
    with open(path, 'wb') as f:
        f.write(directory + body)


if __name__ == '__main__':
    main(sys.argv[1])
