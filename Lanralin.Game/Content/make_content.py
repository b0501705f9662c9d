#!/usr/bin/python3
"""Writes the placeholder .xnb content (MonoGame 3.8 DesktopGL, XNB v5, uncompressed).
Run: /usr/bin/python3 make_content.py   (needs python3-pil, fonts-dejavu-core)."""
import os, struct
from collections import deque
from PIL import Image, ImageDraw, ImageFont

OUT = os.path.dirname(os.path.abspath(__file__))
R = 'Microsoft.Xna.Framework.Content.'
TEX, SND, FONT = R + 'Texture2DReader', R + 'SoundEffectReader', R + 'SpriteFontReader'
MODEL = 'Lanralin.Content.bxObjModelContentsReader, LanralinEngine'

def u7(n):  # 7-bit encoded int (BinaryReader.Read7BitEncodedInt)
    b = b''
    while n >= 0x80:
        b += bytes([n & 0x7F | 0x80]); n >>= 7
    return b + bytes([n])

def xnb(name, readers, body):
    """readers: reader type names (index 1..n); body: primary object incl. its 7-bit type index."""
    d = u7(len(readers)) + b''.join(u7(len(r)) + r.encode() + struct.pack('<i', 0) for r in readers)
    d += u7(0) + body  # no shared resources
    path = os.path.join(OUT, *name.split('/')) + '.xnb'
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(d)) + d)
    print('%7d  %s' % (10 + len(d), os.path.relpath(path, OUT)))

def tex_data(w, h, rgba):  # Texture2DReader: format Color(0), w, h, 1 level, size, bytes
    return struct.pack('<5i', 0, w, h, 1, len(rgba)) + rgba

def texture(name, w, h, rgba):
    xnb(name, [TEX], u7(1) + tex_data(w, h, rgba))

# ---- maze maps: one pixel per cell, x = column, y = row (bikes at rotation 0 drive down) ----
COLORS = {'#': (128, 0, 0), 'b': (255, 0, 0), '.': (0, 0, 0), 'S': (0, 255, 0),
          'E': (0, 0, 255), 'Y': (255, 255, 0), 'W': (255, 255, 255)}
MAZES = {
    'quick': ['#########',
              '#S..#...#',
              '#.#.#.#.#',
              '#.#...#.#',
              '#.###b#.#',
              '#...Y...#',
              '#b#.###.#',
              '#...#..E#',
              '#########'],
    'tough': ['#############',
              '#S..#.....#.#',
              '#.#.#.###.#.#',
              '#.#...#...#.#',
              '#.#####.###.#',
              '#...b.#.#...#',
              '###.#.#.#.#.#',
              '#...#...#.#.#',
              '#.#######.#.#',
              '#.#..Y....#W#',
              '#.#.#####.#.#',
              '#...#...b.#E#',
              '#############'],
    'extreme': ['#################',
                '#S#.....#...#...#',
                '#.#.###.#.#.#.#.#',
                '#.#...#...#...#.#',
                '#.###.#####.###.#',
                '#...#.....#.#...#',
                '###.#####.#.#.###',
                '#...#...#.#Y#...#',
                '#.###.#.#.#####.#',
                '#...b.#.#.....#.#',
                '#.#####.#####.#.#',
                '#.#...#.....#...#',
                '#.#.#.#####.###.#',
                '#...#...W.#...#.#',
                '#####.###.###b#.#',
                '#.....#........E#',
                '#################']}

def check_maze(kind, rows):
    h, w = len(rows), len(rows[0])
    assert all(len(r) == w for r in rows) and set(''.join(rows)) <= set(COLORS), kind
    assert all(c == '#' for c in rows[0] + rows[-1] + ''.join(r[0] + r[-1] for r in rows)), kind + ': border'
    cells = {(x, y): c for y, r in enumerate(rows) for x, c in enumerate(r)}
    (s,), (e,) = [[p for p, c in cells.items() if c == k] for k in 'SE']
    assert e != (0, 0) and s[0] != e[0] and s[1] != e[1], kind + ': E placement'
    assert all(cells[(s[0], s[1] + i)] == '.' for i in (1, 2, 3)), kind + ': no run-up below S'
    assert 1 <= sum(c in 'YW' for c in cells.values()) <= 2 and 'b' in cells.values(), kind
    seen, todo = {s}, deque([s])  # BFS over floor cells (low blocks count as obstacles here)
    while todo:
        x, y = todo.popleft()
        for p in ((x + 1, y), (x - 1, y), (x, y + 1), (x, y - 1)):
            if p not in seen and cells.get(p, '#') in '.SEYW':
                seen.add(p); todo.append(p)
    assert e in seen, kind + ': exit unreachable'
    return w, h

assert sum(''.join(m).count('Y') + ''.join(m).count('W') for m in MAZES.values()) <= 6
for kind, rows in MAZES.items():
    w, h = check_maze(kind, rows)
    texture('levels/maze/%s/1' % kind, w, h,
            b''.join(bytes(COLORS[c] + (255,)) for r in rows for c in r))

# ---- sprite font (SpriteFontReader layout), premultiplied white glyphs ----
def font(name, ttf='/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf', size=44, tw=512):
    f = ImageFont.truetype(ttf, size)
    asc, desc = f.getmetrics()
    line = asc + desc
    chars = [chr(c) for c in range(32, 127)]
    glyphs, pos, x, y, rowh = [], [], 1, 1, 0
    for ch in chars:
        l, t, r, b = f.getbbox(ch)  # relative to the top of the line (ascender), pen at x=0
        if r <= l or b <= t:
            l, t, r, b = 0, 0, 1, 1  # blank glyph (space): one empty pixel
        gw, gh = r - l, b - t
        if x + gw + 1 > tw:
            x, y, rowh = 1, y + rowh + 1, 0
        glyphs.append((ch, l, t, gw, gh, f.getlength(ch)))
        pos.append((x, y)); x += gw + 1; rowh = max(rowh, gh)
    th = y + rowh + 1
    img = Image.new('L', (tw, th), 0)
    d = ImageDraw.Draw(img)
    for (ch, l, t, gw, gh, adv), (px, py) in zip(glyphs, pos):
        if ch != ' ':
            d.text((px - l, py - t), ch, font=f, fill=255)
    tex = bytes(v for a in img.tobytes() for v in (a, a, a, a))
    rects = lambda rs: u7(3) + struct.pack('<i', len(rs)) + b''.join(struct.pack('<4i', *q) for q in rs)
    body = u7(1) + u7(2) + tex_data(tw, th, tex)
    body += rects([(px, py, g[3], g[4]) for g, (px, py) in zip(glyphs, pos)])           # glyph bounds
    body += rects([(0, g[2], g[3], line) for g in glyphs])                              # cropping
    body += u7(5) + struct.pack('<i', len(chars)) + ''.join(chars).encode('ascii')      # char map
    body += struct.pack('<if', line, 0.0)                                               # line spacing, spacing
    body += u7(7) + struct.pack('<i', len(glyphs)) + b''.join(                          # kerning
        struct.pack('<3f', l, gw, adv - l - gw) for ch, l, t, gw, gh, adv in glyphs)
    body += b'\x01?'                                                                    # default char '?'
    L = R + 'ListReader`1[[%s]]'
    xnb(name, [FONT, TEX, L % 'Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework',
               R + 'RectangleReader', L % 'System.Char, mscorlib', R + 'CharReader',
               L % 'Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework', R + 'Vector3Reader'], body)

font('fonts/microgammad_44')

# ---- blank 4x4 opaque white textures ----
for n in ['textures/common/buttons_white', 'textures/gamelogo/positron', 'textures/gamelogo/telberel',
          'textures/bikes/trail', 'models/bikes/bike', 'models/bikes/bike_hires',
          'textures/levels/walls_hires', 'textures/levels/walls', 'textures/levels/grid_hires',
          'textures/levels/grid', 'models/bikes/wheel_5_high_diffuse',
          'models/bikes/wheel_5_high_normal', 'models/bikes/wheel_5_high_material']:
    texture(n, 4, 4, b'\xff' * 64)

# ---- silent sounds: 0.1 s PCM mono 16-bit 22050 Hz ----
def sound(name, rate=22050, ms=100):
    n = rate * ms // 1000
    fmt = struct.pack('<HHIIHHH', 1, 1, rate, rate * 2, 2, 16, 0)  # WAVEFORMATEX
    xnb(name, [SND], u7(1) + struct.pack('<i', len(fmt)) + fmt + struct.pack('<i', 2 * n)
        + bytes(2 * n) + struct.pack('<3i', 0, n, ms))

V = 'audio/voices/Male/'
for n in (['audio/sfx/SFX_BikeDriving_Loop', 'audio/sfx/SFX_BikeTurning', 'audio/sfx/SFX_BikeCrashWall',
           'audio/sfx/SFX_BikeCrashTrail', V + 'Reach The Exit'] + [V + 'Reset %d' % i for i in range(1, 6)]
          + [V + 'maze/' + w for w in ('awesome', 'amazing', 'impressive', 'stunning')]
          + [V + 'countdown/' + w for w in ('3', '2', '1', 'Go')]):
    sound(n)

# ---- box models for bxObjModelContentsReader ----
def box(name, lo, hi):
    c = [(a + b) / 2 for a, b in zip(lo, hi)]
    hs = [(b - a) / 2 for a, b in zip(lo, hi)]
    e = lambda i, s=1: tuple(s if k == i else 0 for k in range(3))
    verts, idx = [], []
    for a in range(3):
        for s in (1, -1):
            n, u, v = e(a, s), e((a + 1) % 3), e((a + 2) % 3)
            if s < 0:
                u, v = v, u  # keep u x v = n so the corners run the same way round seen from outside
            base = len(verts)
            for su, sv, tu, tv in ((-1, -1, 0, 1), (1, -1, 1, 1), (1, 1, 1, 0), (-1, 1, 0, 0)):
                p = [c[k] + hs[k] * (n[k] + su * u[k] + sv * v[k]) for k in range(3)]
                verts.append(struct.pack('<14f', *p, *n, tu, tv, *u, *v))
            idx += [base, base + 2, base + 1, base, base + 3, base + 2]  # clockwise: front faces
    body = u7(1) + struct.pack('<i', len(verts)) + b''.join(verts)
    body += struct.pack('<i%dH' % len(idx), len(idx), *idx)
    xnb(name, [MODEL], body)

for n in ('body1_5_high', 'body2_5_high', 'body3_5_high'):
    box('models/bikes/' + n, (-2, 0, -10), (2, 6, 10))
box('models/bikes/wheel_5_high', (-0.5, -3.5, -3.5), (0.5, 3.5, 3.5))
