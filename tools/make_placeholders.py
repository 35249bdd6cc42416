#!/usr/bin/env python3
"""Writes the blank placeholder content under 001_Flipper/Content (see the README there).
usage: tools/make_placeholders.py ASSETS_TSV [CONTENT_DIR]
ASSETS_TSV: a header line, then one asset per line: path as the code loads it <TAB> type.
Writes Texture2D (PNG), SpriteSheet, SoundEffect, Song, Video, the Decor sample and the level map's
tileset. Needs sox (silent ogg) and ImageMagick (/usr/bin/convert, labels). Fonts, effects and the
map's .tmx are not made here (README)."""
import os, re, struct, subprocess, sys, zlib, colorsys

# Game-object sizes: first matching pattern wins, else 64x64 (a texture, or one sprite-sheet frame).
SIZES = [(r"Block2$", 128, 64), (r"Block4$", 256, 64), (r"Block16$", 1024, 64), (r"Block8-8$", 512, 512),
         (r"Walls/Line$", 1024, 8), (r"15$", 64, 17), (r"30$", 64, 37), (r"60$", 64, 111), (r"75$", 64, 239),
         (r"Stick128$", 128, 16), (r"Stick256$", 256, 16), (r"Stick384$", 384, 16), (r"Cogs/|Saws/saw|BigInverter", 128, 128),
         (r"Particles/", 16, 16), (r"Background/", 512, 512), (r"Big$", 256, 64), (r"Medium$", 192, 64), (r"Small$", 128, 64),
         (r"Chain/", 16, 32)]
col = lambda x, ys, texts, pt=40: [(t, x, y, pt) for t, y in zip(texts, ys)]
G, M, S, C = "Sprites/GUI/Menu/", "Sprites/GUI/Menu12321/", "Sprites/GUI/Menu12321/Settings_Menu/", "Sprites/GUI/Menu12321/Controls_Menu/"
BACK = col(720, [811], ["Apply"]) + col(1060, [811], ["Back"])
# GUI textures, laid out for the 1920x1080 coordinates the screens use: path -> (w, h, kind, labels)
GUI = {G + "Main_Menu/menu_BG": (1920, 1080, "bg", [("Flipper", 960, 280, 120)]),
       G + "Main_Menu/menu_Options_FULL": (1920, 1080, "clear", col(351, range(537, 918, 95), ["Play", "Level Selection", "Options", "Credits", "Exit"])),
       G + "Main_Menu/menu_selected": (420, 80, "hl", []),
       G + "Pause_Menu/Pmenu_BG": (1920, 1080, "dim", [("Paused", 960, 200, 80)]),
       G + "Pause_Menu/Pmenu_Options_FULL": (1920, 1080, "clear", col(960, [346, 458, 566, 673, 783], ["Continue", "Restart", "Map", "Controls", "Main Menu"])),
       G + "Pause_Menu/Pmenu_Selected": (324, 90, "hl", []),
       M + "Options_Menu/OMenu_BG": (1920, 1080, "bg", [("Options", 960, 200, 80)]),
       M + "Options_Menu/Omenu_Options_FULL": (1920, 1080, "clear", col(960, [456, 564, 671], ["Settings", "Controls", "Back"])),
       M + "Options_Menu/OMenu_Selected": (320, 90, "hl", []),
       S + "Smenu_BG": (1920, 1080, "bg", [("Settings", 960, 200, 80)]),
       S + "Smenu_Options_Full": (1920, 1080, "clear", col(625, [364, 477, 591, 698], ["Resolution", "Full Screen", "Music", "Sound FX"]) + BACK),
       S + "Smenu_Selected": (320, 90, "hl", []),
       S + "Smenu_ON": (140, 56, "obj", [("On", 70, 28, 32)]), S + "Smenu_OFF": (140, 56, "obj", [("Off", 70, 28, 32)]),
       C + "Config_controls_BG": (1920, 1080, "bg", [("Controls", 960, 200, 80)]),
       C + "controls_Comando": (1920, 1080, "bg", [("Controls (gamepad)", 960, 200, 80)]),
       C + "Config_Options_Full": (1920, 1080, "clear", BACK),
       C + "Config_controls_selected": (340, 100, "hl", []), C + "Config_controls_box": (320, 90, "dim", []),
       **{C + "Config_controls_" + k.lower(): (320, 60, "clear", [(k, 160, 30, 36)]) for k in ["Left", "Right", "Jump", "Crouch"]},
       M + "menu_credits": (1920, 1080, "bg", [("Credits", 960, 200, 80)]),
       "Sprites/GUI/Story/story1": (1920, 1080, "bg", [("Story 1", 960, 540, 80)]),
       M + "loading": (1920, 1080, "bg", [("Loading...", 960, 540, 80)]),
       G + "chapter_menu_back": (1920, 1080, "bg", []),
       **{G + "chapter_%d_%s" % (n, s): (600, 150, "obj", [("Chapter %d" % n, 300, 75, 56)]) for n in (1, 2) for s in ("selected", "unselected")},
       G + "Settings_arrows": (400, 56, "clear", [("<", 20, 28, 44), (">", 380, 28, 44)]),
       G + "settings_volume_box": (300, 40, "dim", []), G + "settings_volume_barra": (300, 40, "obj", []),
       G + "clock": (200, 70, "dim", []),
       G + "LevelFinished/menuBg": (860, 100, "dim", []),
       **{G + "LevelFinished/options" + k: (640, 50, "clear", [("Map", 35, 19, 28), ("Retry", 275, 19, 28), (t, 565, 19, 28)]) for k, t in [("", "Next"), ("Last", "End")]},
       G + "LevelFinished/selected": (220, 60, "hl", []),
       G + "LevelFinished/black_endl": (1920, 540, "black", []), G + "LevelFinished/black_end-bot": (1920, 140, "black", []),
       G + "LevelFinished/LevelComplete": (640, 120, "obj", [("Level Complete", 320, 60, 56)]),
       **{G + "LevelFinished/medal" + k + g: (200, 200, "obj", [(t, 100, 100, 36)]) for k, t in [(" Shiny", "Shiny"), ("Speed", "Speed"), ("1Run", "1st Run")] for g in ("", "-Grey")},
       G + "LevelSelection/Bar": (1400, 120, "dim", []), G + "LevelSelection/Cursor": (96, 96, "hl", []),
       **{G + "LevelSelection/" + k: (96, 96, "obj", [(k, 48, 48, 16)]) for k in ["Clear", "Shiny", "Locked", "Unlocked"]},
       **{G + "LevelSelection/Medals/%s-%s" % (k, s): (80, 80, "obj", [(k[:2], 40, 40, 28)]) for k in ["1sRun", "Shiny", "Speed"] for s in ("On", "Off")},
       "UeTextures/blank": (4, 4, "white", []), "UeTextures/background": (1920, 1080, "bg", []),
       "UeTextures/gradient": (64, 64, "dim", []), "gradient": (64, 64, "dim", []),
       "ftLogo": (1920, 1080, "bg", [("Flipper", 960, 540, 160)])}
def rgba(name, kind):
    h = zlib.crc32(name.encode()) % 360 / 360.0
    s = 0.0 if re.search(r"(Off|Grey|unselected|Locked)$", name) else 0.55
    v, a = {"bg": (0.25, 255), "dim": (0.15, 200), "hl": (0.95, 120), "black": (0, 255), "clear": (0, 0), "white": (1, 255)}.get(kind, (0.8, 255))
    r, g, b = colorsys.hsv_to_rgb(h, s if kind != "white" else 0, v)
    return [int(c * a) for c in (r, g, b)] + [a]  # premultiplied, as SpriteBatch blends
def pixels(w, h, c, frames=1, border=True):  # rows of RGBA; frames side by side, each a little darker
    e = bytes([int(v * 0.6) for v in c[:3]] + c[3:])
    fill = [bytes([int(v * (1 - 0.12 * f)) for v in c[:3]] + c[3:]) for f in range(frames)]
    if not border:
        return [b"".join(f * w for f in fill)] * h
    mid = b"".join(e * 2 + f * (w - 4) + e * 2 for f in fill)
    return [e * w * frames if y < 2 or y >= h - 2 else mid for y in range(h)]
def png(path, w, h, rows, labels=()):
    def chunk(t, d):
        return struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    data = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0)) \
        + chunk(b"IDAT", zlib.compress(b"".join(b"\x00" + r for r in rows), 9)) + chunk(b"IEND", b"")
    write(path, data)
    if labels:
        args = ["/usr/bin/convert", path, "-font", "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "-fill", "white", "-gravity", "center"]
        for t, x, y, pt in labels:
            args += ["-pointsize", str(pt), "-annotate", "%+d%+d" % (x - w // 2, y - h // 2), t]
        subprocess.check_call(args + ["-strip", "PNG32:" + path])
def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    open(path, "wb").write(data)
def s7(n):  # 7-bit encoded int
    out = bytearray()
    while n >= 0x80:
        out.append(n & 0x7F | 0x80)
        n >>= 7
    return bytes(out + bytes([n]))
def lz4(d):  # LZ4 block format, greedy matches (MonoGame reads XNB flag 0x40)
    out, i, anchor, table = bytearray(), 0, 0, {}
    def more(v):
        return b"\xff" * (v // 255) + bytes([v % 255])
    while i + 12 <= len(d):
        j = table.get(d[i:i + 4]); table[d[i:i + 4]] = i
        if j is None or i - j > 65535:
            i += 1
            continue
        m = 4
        while i + m < len(d) - 5 and d[j + m] == d[i + m]:
            m += 1
        lit = i - anchor
        out += bytes([min(lit, 15) << 4 | min(m - 4, 15)]) + (more(lit - 15) if lit >= 15 else b"") + d[anchor:i]
        out += struct.pack("<H", i - j) + (more(m - 19) if m >= 19 else b"")
        i = anchor = i + m
    lit = len(d) - anchor
    return bytes(out + bytes([min(lit, 15) << 4]) + (more(lit - 15) if lit >= 15 else b"") + d[anchor:])
def xnb(path, readers, payload):
    body = s7(len(readers)) + b"".join(s7(len(r)) + r.encode() + b"\0\0\0\0" for r in readers) + b"\0" + s7(1) + payload
    packed = lz4(body)
    write(path + ".xnb", b"XNBd\x05\x40" + struct.pack("<ii", 14 + len(packed), len(body)) + packed)
TEX = "Microsoft.Xna.Framework.Content.Texture2DReader"
tex_payload = lambda w, h, rows: struct.pack("<iiiii", 0, w, h, 1, w * h * 4) + b"".join(rows)
size = lambda name: next(((w, h) for p, w, h in SIZES if re.search(p, name)), (64, 64))
def sheet(path, name):
    w, h = size(name)
    frames = b"".join(s7(len(str(i))) + str(i).encode() + struct.pack("<iiii", i * w, 0, w, h) for i in range(4))
    xnb(path, ["UnleashedEngine2D.Components.SpriteSheetReader, UnleashedEngine2D", TEX],
        struct.pack("<iii", 0, 12, 1) + s7(2) + tex_payload(w * 4, h, pixels(w, h, rgba(name, "obj"), 4)) + struct.pack("<i", 4) + frames)
content = sys.argv[2] if len(sys.argv) > 2 else "001_Flipper/Content"
os.makedirs(os.path.join(content, "Sounds/Music"), exist_ok=True)
subprocess.check_call(["sox", "-n", "-r", "22050", "-c", "1", os.path.join(content, "Sounds/Music/silence.ogg"), "trim", "0", "1"])
for line in open(sys.argv[1]).read().splitlines()[1:]:
    name, typ = line.split("\t")[:2]
    name = name.replace("\\", "/")
    out = os.path.join(content, name)
    if typ == "Texture2D" and "<" not in name:
        w, h, kind, labels = GUI.get(name, size(name) + ("obj", []))
        c = rgba(name, kind)
        if "Ramps/" in name:
            png(out + ".png", 256, 1, [b"".join(bytes([v, v, v, 255]) for v in range(256))])
        else:
            png(out + ".png", w, h, pixels(w, h, c, 1, kind in ("obj", "bg")), labels)
    elif typ == "SpriteSheet" and "<" not in name:
        sheet(out, name)
    elif typ == "SoundEffect":
        xnb(out, ["Microsoft.Xna.Framework.Content.SoundEffectReader"], struct.pack("<iHHIIHHHi", 18, 1, 1, 22050, 44100, 2, 16, 0, 882)
            + bytes(882) + struct.pack("<iii", 0, 441, 20))
    elif typ == "Song":  # every song shares one silent ogg beside it
        xnb(out, ["Microsoft.Xna.Framework.Content.SongReader", "Microsoft.Xna.Framework.Content.Int32Reader"], s7(11) + b"silence.ogg" + s7(2) + struct.pack("<i", 1000))
    elif typ == "Video":
        xnb(out, ["Microsoft.Xna.Framework.Content.VideoStandInReader, Flipper"], struct.pack("<i", 2000))
    elif typ == "TiledLib.Map":
        xnb(out, ["TiledLib.MapReader, Stubs"], s7(12) + b"tiledMap.tmx")
        png(os.path.join(os.path.dirname(out), "tiledMapTiles.png"), 480, 120, pixels(120, 120, rgba(name, "obj"), 4))
d = os.path.join(content, "Sprites/Decor/Placeholder/")
xnb(d + "rock", [TEX], tex_payload(64, 64, pixels(64, 64, rgba("rock", "obj"))))
sheet(d + "Flower/Flower", "Flower")
