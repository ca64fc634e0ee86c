// Stand-in for the XNA content pipeline (which can't be had here). It writes the .xnb files
// MonoGame's ContentManager reads from the plain placeholder sources of one content folder:
// content.txt lists solid-colour textures (optionally labelled with their name), fonts rasterized
// from the system's DejaVu Sans, effects written as GLSL (MonoGame MGFX, OpenGL) and models built
// from boxes, spheres, grids and ring segments. Usage: XnbBuilder <content folder> <output folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

    static int Main(string[] args)
    {
        string source = args[0], output = args[1];
        string[] lines = File.ReadAllLines(Path.Combine(source, "content.txt"));
        int count = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            string[] w = Words(lines[i]);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            string name = w[1].Replace('\\', '/');
            string target = Path.Combine(output, name + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            byte[] data;
            switch (w[0])
            {
                case "texture":
                    data = Textures.Build(w);
                    break;
                case "font":
                    // Only a size is read here, and it is applied to DejaVu Sans over characters
                    // 32–126 with spacing 0 and '?' as the default character; MonoGame's pipeline
                    // takes the font name, size, spacing, character regions and default character
                    // from a .spritefont description.
                    data = Fonts.Build(F(w[2]));
                    break;
                case "effect":
                    data = Effects.Build(name, File.ReadAllText(Path.Combine(source, w[2])));
                    break;
                case "model":
                    var meshes = new List<string[]>();
                    while (i + 1 < lines.Length && lines[i + 1].StartsWith(" ")) meshes.Add(Words(lines[++i]));
                    data = Models.Build(meshes);
                    break;
                default:
                    throw new Exception("unknown content kind: " + lines[i]);
            }
            File.WriteAllBytes(target, data);
            count++;
        }
        Console.WriteLine("XnbBuilder: " + count + " assets from " + source);
        return 0;
    }

    public static string[] Words(string line) { return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries); }
    public static float F(string s) { return float.Parse(s, Inv); }

    /// <summary>
    /// An .xnb: header, the type readers used, the shared resource count, the primary object,
    /// then the shared resources.
    /// </summary>
    public static byte[] Xnb(string[] readers, Action<BinaryWriter> body)
    {
        return Xnb(readers, body, null, 0);
    }

    public static byte[] Xnb(string[] readers, Action<BinaryWriter> body, Action<BinaryWriter> shared, int sharedCount)
    {
        var content = new MemoryStream();
        var w = new BinaryWriter(content);
        w.Write7BitEncodedInt(readers.Length);
        foreach (string r in readers) { w.Write(r); w.Write(0); }
        w.Write7BitEncodedInt(sharedCount);
        body(w);
        if (shared != null) shared(w);
        w.Flush();
        var file = new MemoryStream();
        var f = new BinaryWriter(file);
        f.Write(Encoding.ASCII.GetBytes("XNBd"));
        f.Write((byte)5);
        f.Write((byte)0);
        f.Write((int)(10 + content.Length));
        f.Write(content.ToArray());
        return file.ToArray();
    }

    public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader";

    public static void WriteTexture(BinaryWriter w, int width, int height, byte[] rgba)
    {
        w.Write(0); // SurfaceFormat.Color
        w.Write(width);
        w.Write(height);
        // Always a single mip level, with no option to generate mipmaps, unlike MonoGame's texture
        // processor, which can build a mip chain when asked to.
        w.Write(1);
        w.Write(rgba.Length);
        w.Write(rgba);
    }
}

/// <summary>
/// Glyphs of DejaVu Sans through StbTrueTypeSharp: used for fonts and for texture labels.
/// </summary>
static unsafe class Glyphs
{
    static StbTrueTypeSharp.StbTrueType.stbtt_fontinfo font;

    static StbTrueTypeSharp.StbTrueType.stbtt_fontinfo Font
    {
        get
        {
            if (font == null) font = StbTrueTypeSharp.StbTrueType.CreateFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), 0);
            return font;
        }
    }

    public static float Scale(float pixelHeight) { return StbTrueTypeSharp.StbTrueType.stbtt_ScaleForPixelHeight(Font, pixelHeight); }

    public static void VMetrics(float scale, out int ascent, out int lineSpacing)
    {
        int a, d, g;
        StbTrueTypeSharp.StbTrueType.stbtt_GetFontVMetrics(Font, &a, &d, &g);
        ascent = (int)Math.Ceiling(a * scale);
        lineSpacing = (int)Math.Ceiling((a - d + g) * scale);
    }

    /// <summary>
    /// The coverage bitmap of one character, its offset from the pen on the baseline and its
    /// advance.
    /// </summary>
    public static byte[] Render(char c, float scale, out int width, out int height, out int xoff, out int yoff, out int advance)
    {
        int adv, lsb, w, h, x, y;
        StbTrueTypeSharp.StbTrueType.stbtt_GetCodepointHMetrics(Font, c, &adv, &lsb);
        advance = (int)Math.Round(adv * scale);
        byte* bmp = StbTrueTypeSharp.StbTrueType.stbtt_GetCodepointBitmap(Font, scale, scale, c, &w, &h, &x, &y);
        width = w; height = h; xoff = x; yoff = y;
        var result = new byte[w * h];
        for (int i = 0; i < result.Length; i++) result[i] = bmp[i];
        if (bmp != null) StbTrueTypeSharp.StbTrueType.stbtt_FreeBitmap(bmp, null);
        return result;
    }
}

static class Textures
{
    /// <summary>
    /// texture NAME W H R G B A [radial | label | text=T]: a plain colour with a darker border;
    /// "radial" fades towards the edge (particles, cursor), premultiplied, "label" writes the last part of the
    /// name without a Selected or Activated suffix, "text=T" writes T.
    /// </summary>
    public static byte[] Build(string[] w)
    {
        int width = int.Parse(w[2]), height = int.Parse(w[3]);
        byte r = byte.Parse(w[4]), g = byte.Parse(w[5]), b = byte.Parse(w[6]), a = byte.Parse(w[7]);
        string option = w.Length > 8 ? w[8] : "";
        var rgba = new byte[width * height * 4];
        int border = Math.Max(1, Math.Min(width, height) / 16);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int i = (y * width + x) * 4;
                float f = (option != "radial" && (x < border || y < border || x >= width - border || y >= height - border)) ? 0.6f : 1f;
                // Plain and labelled textures keep their colour unscaled by alpha, while
                // MonoGame's texture processor premultiplies alpha by default; only the "radial"
                // branch below premultiplies.
                rgba[i] = (byte)(r * f); rgba[i + 1] = (byte)(g * f); rgba[i + 2] = (byte)(b * f); rgba[i + 3] = a;
                if (option == "radial")
                {
                    float dx = (x + 0.5f) / width * 2 - 1, dy = (y + 0.5f) / height * 2 - 1;
                    // Premultiplied, as SpriteBatch blends.
                    float alpha = (float)Math.Max(0, 1 - Math.Sqrt(dx * dx + dy * dy));
                    rgba[i + 3] = (byte)(a * alpha);
                    for (int k = 0; k < 3; k++) rgba[i + k] = (byte)(rgba[i + k] * alpha);
                }
            }
        if (option.StartsWith("text="))
            DrawText(rgba, width, height, option.Substring(5), (byte)20);
        if (option == "label")
        {
            string text = w[1].Replace('\\', '/').Split('/').Last().Replace("Selected", "").Replace("Activated", "").Replace("Title_", "");
            bool dark = r + g + b > 380;
            DrawText(rgba, width, height, text, dark ? (byte)20 : (byte)245);
        }
        return Program.Xnb(new[] { Program.Texture2DReader }, o =>
        {
            o.Write7BitEncodedInt(1);
            Program.WriteTexture(o, width, height, rgba);
        });
    }

    static void DrawText(byte[] rgba, int width, int height, string text, byte shade)
    {
        float pixelHeight = Math.Min(height * 0.6f, width * 1.6f / Math.Max(1, text.Length));
        float scale = Glyphs.Scale(pixelHeight);
        int ascent, lineSpacing;
        Glyphs.VMetrics(scale, out ascent, out lineSpacing);
        int total = 0;
        foreach (char c in text) { int gw, gh, gx, gy, adv; Glyphs.Render(c, scale, out gw, out gh, out gx, out gy, out adv); total += adv; }
        int penX = (width - total) / 2, baseline = (height - lineSpacing) / 2 + ascent;
        foreach (char c in text)
        {
            int gw, gh, gx, gy, adv;
            byte[] glyph = Glyphs.Render(c, scale, out gw, out gh, out gx, out gy, out adv);
            for (int y = 0; y < gh; y++)
                for (int x = 0; x < gw; x++)
                {
                    int px = penX + gx + x, py = baseline + gy + y;
                    if (px < 0 || py < 0 || px >= width || py >= height) continue;
                    int i = (py * width + px) * 4;
                    float cover = glyph[y * gw + x] / 255f;
                    for (int k = 0; k < 3; k++) rgba[i + k] = (byte)(rgba[i + k] * (1 - cover) + shade * cover);
                    rgba[i + 3] = (byte)Math.Max(rgba[i + 3], glyph[y * gw + x]);
                }
            penX += adv;
        }
    }
}

static class Fonts
{
    const string List = "Microsoft.Xna.Framework.Content.ListReader`1[[{0}, MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null]]";

    /// <summary>
    /// A SpriteFont of the printable ASCII characters, packed in rows into one white texture whose
    /// alpha is the glyph coverage (premultiplied).
    /// </summary>
    public static byte[] Build(float size)
    {
        float scale = Glyphs.Scale(size);
        int ascent, lineSpacing;
        Glyphs.VMetrics(scale, out ascent, out lineSpacing);
        const int texWidth = 512;
        var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
        var glyphBitmaps = new List<byte[]>();
        var bounds = new List<int[]>();   // x, y, w, h in the texture
        var cropping = new List<int[]>(); // xoff, yoff from the top of the line, w, line spacing
        var kerning = new List<float[]>();
        int penX = 0, penY = 0, rowHeight = 0;
        foreach (char c in chars)
        {
            int gw, gh, gx, gy, adv;
            byte[] bmp = Glyphs.Render(c, scale, out gw, out gh, out gx, out gy, out adv);
            if (penX + gw + 1 > texWidth) { penX = 0; penY += rowHeight + 1; rowHeight = 0; }
            glyphBitmaps.Add(bmp);
            bounds.Add(new[] { penX, penY, gw, gh });
            cropping.Add(new[] { Math.Max(0, gx), ascent + gy, gw, lineSpacing });
            kerning.Add(new float[] { Math.Min(0, gx), gw, adv - gw - Math.Min(0, gx) });
            penX += gw + 1;
            rowHeight = Math.Max(rowHeight, gh);
        }
        int texHeight = 1;
        while (texHeight < penY + rowHeight + 1) texHeight *= 2;
        var rgba = new byte[texWidth * texHeight * 4];
        for (int g = 0; g < chars.Count; g++)
            for (int y = 0; y < bounds[g][3]; y++)
                for (int x = 0; x < bounds[g][2]; x++)
                {
                    byte cover = glyphBitmaps[g][y * bounds[g][2] + x];
                    int i = ((bounds[g][1] + y) * texWidth + bounds[g][0] + x) * 4;
                    rgba[i] = rgba[i + 1] = rgba[i + 2] = rgba[i + 3] = cover;
                }

        string[] readers = {
            "Microsoft.Xna.Framework.Content.SpriteFontReader",
            Program.Texture2DReader,
            string.Format(List, "Microsoft.Xna.Framework.Rectangle"),
            "Microsoft.Xna.Framework.Content.RectangleReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, System.Private.CoreLib]]",
            "Microsoft.Xna.Framework.Content.CharReader",
            string.Format(List, "Microsoft.Xna.Framework.Vector3"),
            "Microsoft.Xna.Framework.Content.Vector3Reader" };
        return Program.Xnb(readers, o =>
        {
            o.Write7BitEncodedInt(1);
            o.Write7BitEncodedInt(2);
            Program.WriteTexture(o, texWidth, texHeight, rgba);
            o.Write7BitEncodedInt(3);
            o.Write(bounds.Count);
            foreach (var r in bounds) foreach (int v in r) o.Write(v);
            o.Write7BitEncodedInt(3);
            o.Write(cropping.Count);
            foreach (var r in cropping) foreach (int v in r) o.Write(v);
            o.Write7BitEncodedInt(5);
            o.Write(chars.Count);
            foreach (char c in chars) o.Write(c);
            o.Write(lineSpacing);
            o.Write(0f);
            o.Write7BitEncodedInt(7);
            o.Write(kerning.Count);
            foreach (var k in kerning) foreach (float v in k) o.Write(v);
            o.Write(true);
            o.Write('?');
        });
    }
}

/// <summary>
/// Effect sources: "param TYPE NAME" lines (TYPE float, float2..4, float4x4, bool, int, texture,
/// each optionally [N], or "struct[N] NAME member:type ..."), "shader vertex|fragment NAME" up to
/// "end" in GLSL 1.10, and "technique NAME" followed by "pass NAME VERTEX FRAGMENT". Numeric
/// parameters share one constant buffer, the uniform vec4 array P, one row per vector or scalar
/// and four per matrix (holding its transpose, so "v * NAME" works as in HLSL); a #define names
/// each parameter. Textures a fragment shader names become its sampler2D uniforms.
/// </summary>
static class Effects
{
    class Param
    {
        public string Name; public int Class, Type, Rows, Cols, Count; public List<Param> Members = new List<Param>();
        public int Offset = -1;
    }

    static Param Parse(string type, string name)
    {
        var p = new Param { Name = name };
        int bracket = type.IndexOf('[');
        if (bracket >= 0) { p.Count = int.Parse(type.Substring(bracket + 1, type.Length - bracket - 2)); type = type.Substring(0, bracket); }
        switch (type)
        {
            case "texture": p.Class = 3; p.Type = 7; break;
            case "bool": p.Class = 0; p.Type = 1; p.Rows = p.Cols = 1; break;
            case "int": p.Class = 0; p.Type = 2; p.Rows = p.Cols = 1; break;
            case "float": p.Class = 0; p.Type = 3; p.Rows = p.Cols = 1; break;
            case "float4x4": p.Class = 2; p.Type = 3; p.Rows = p.Cols = 4; break;
            case "struct": p.Class = 4; p.Type = 0; break;
            default: p.Class = 1; p.Type = 3; p.Rows = 1; p.Cols = type[5] - '0'; break;
        }
        return p;
    }

    public static byte[] Build(string name, string source)
    {
        var parameters = new List<Param>();
        var shaders = new List<Tuple<bool, string, string>>(); // vertex?, name, code
        var techniques = new List<Tuple<string, List<string[]>>>();
        string[] lines = source.Replace("\r", "").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string[] w = Program.Words(lines[i]);
            if (w.Length == 0 || w[0].StartsWith("//")) continue;
            if (w[0] == "param")
            {
                Param p = Parse(w[1], w[2]);
                foreach (string m in w.Skip(3)) p.Members.Add(Parse(m.Split(':')[1], m.Split(':')[0]));
                parameters.Add(p);
            }
            else if (w[0] == "shader")
            {
                var code = new StringBuilder();
                while (lines[++i].Trim() != "end") code.AppendLine(lines[i]);
                shaders.Add(Tuple.Create(w[1] == "vertex", w[2], code.ToString()));
            }
            else if (w[0] == "technique") techniques.Add(Tuple.Create(w[1], new List<string[]>()));
            else if (w[0] == "pass") techniques.Last().Item2.Add(w);
        }

        int rows = 0;
        var defines = new StringBuilder();
        foreach (Param p in parameters)
        {
            if (p.Class >= 3) continue;
            p.Offset = rows * 16;
            string comp = p.Cols == 1 ? ".x" : p.Cols == 4 ? "" : ".xyzw".Substring(0, p.Cols + 1);
            if (p.Class == 2) defines.AppendFormat("#define {0} mat4(P[{1}],P[{2}],P[{3}],P[{4}])\n", p.Name, rows, rows + 1, rows + 2, rows + 3);
            else if (p.Count > 0) defines.AppendFormat("#define {0}(i) P[{1}+(i)]{2}\n", p.Name, rows, comp);
            else defines.AppendFormat("#define {0} P[{1}]{2}\n", p.Name, rows, comp);
            rows += (p.Class == 2 ? 4 : 1) * Math.Max(1, p.Count);
        }
        rows = Math.Max(rows, 1);

        var mgfx = new MemoryStream();
        var o = new BinaryWriter(mgfx);
        o.Write(Encoding.ASCII.GetBytes("MGFX"));
        o.Write((byte)10);
        o.Write((byte)0);
        o.Write(name.GetHashCode() & 0x7fffffff ^ source.Length);
        var inBuffer = parameters.Where(p => p.Offset >= 0).ToList();
        o.Write(1);
        o.Write("P");
        o.Write((short)(rows * 16));
        o.Write(inBuffer.Count);
        foreach (Param p in inBuffer) { o.Write(parameters.IndexOf(p)); o.Write((ushort)p.Offset); }

        o.Write(shaders.Count);
        foreach (var s in shaders)
        {
            var samplers = parameters.Where(p => p.Type == 7 && !s.Item1 && System.Text.RegularExpressions.Regex.IsMatch(s.Item3, "\\b" + p.Name + "\\b")).ToList();
            var code = new StringBuilder("#version 110\nuniform vec4 P[" + rows + "];\n");
            code.Append(defines);
            foreach (Param t in samplers) code.AppendLine("uniform sampler2D " + t.Name + ";");
            if (s.Item1) code.Append("uniform vec4 posFixup;\n#define FIXUP gl_Position.y *= posFixup.y; gl_Position.xy += posFixup.zw * gl_Position.ww; gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n");
            code.Append(s.Item3);
            byte[] glsl = Encoding.ASCII.GetBytes(code.ToString());
            o.Write(s.Item1);
            o.Write(glsl.Length);
            o.Write(glsl);
            o.Write((byte)samplers.Count);
            for (int k = 0; k < samplers.Count; k++)
            {
                o.Write((byte)0); o.Write((byte)k); o.Write((byte)k); o.Write(false);
                o.Write(samplers[k].Name);
                o.Write((byte)parameters.IndexOf(samplers[k]));
            }
            o.Write((byte)1); o.Write((byte)0);
            var attributes = new List<Tuple<string, int>>();
            if (s.Item1)
                foreach (var usage in new[] { Tuple.Create("a_position", 0), Tuple.Create("a_color", 1), Tuple.Create("a_texcoord", 2), Tuple.Create("a_normal", 3), Tuple.Create("a_binormal", 4), Tuple.Create("a_tangent", 5) })
                    if (s.Item3.Contains(usage.Item1)) attributes.Add(usage);
            o.Write((byte)attributes.Count);
            foreach (var a in attributes) { o.Write(a.Item1); o.Write((byte)a.Item2); o.Write((byte)0); o.Write((short)0); }
        }

        o.Write(parameters.Count);
        foreach (Param p in parameters) WriteParam(o, p);

        o.Write(techniques.Count);
        foreach (var t in techniques)
        {
            o.Write(t.Item1);
            o.Write(0);
            o.Write(t.Item2.Count);
            foreach (string[] pass in t.Item2)
            {
                o.Write(pass[1]);
                o.Write(0);
                o.Write(shaders.FindIndex(s => s.Item1 && s.Item2 == pass[2]));
                o.Write(shaders.FindIndex(s => !s.Item1 && s.Item2 == pass[3]));
                o.Write(false); o.Write(false); o.Write(false);
            }
        }
        o.Write(Encoding.ASCII.GetBytes("MGFX"));
        o.Flush();

        byte[] bytes = mgfx.ToArray();
        return Program.Xnb(new[] { "Microsoft.Xna.Framework.Content.EffectReader" }, w =>
        {
            w.Write7BitEncodedInt(1);
            w.Write(bytes.Length);
            w.Write(bytes);
        });
    }

    static void WriteParam(BinaryWriter o, Param p)
    {
        o.Write((byte)p.Class);
        o.Write((byte)p.Type);
        o.Write(p.Name);
        o.Write("");
        o.Write(0);
        o.Write((byte)p.Rows);
        o.Write((byte)p.Cols);
        o.Write(p.Count);
        for (int i = 0; i < p.Count; i++)
        {
            var element = new Param { Name = "", Class = p.Class, Type = p.Type, Rows = p.Rows, Cols = p.Cols, Members = p.Members };
            WriteParam(o, element);
        }
        o.Write(p.Count > 0 ? 0 : p.Members.Count);
        if (p.Count == 0) foreach (Param m in p.Members) WriteParam(o, m);
        if (p.Count == 0 && p.Members.Count == 0 && p.Type >= 1 && p.Type <= 3)
            for (int i = 0; i < p.Rows * p.Cols; i++) o.Write(0f);
    }
}

/// <summary>
/// Mesh lines, each a mesh and a bone of the same name placed at the mesh's centre under the
/// root bone: "box NAME cx cy cz sx sy sz", "sphere NAME cx cy cz r segments", "grid NAME cx cy cz
/// sx sz cells" (flat ground facing up) and "ring NAME cx cy cz inner outer fromDeg toDeg" (flat
/// ring segment). Vertices use the framework's 56-byte layout; front faces wind clockwise.
/// </summary>
static class Models
{
    class Mesh
    {
        public string Name; public float[] Center;
        public List<float[]> Vertices = new List<float[]>(); // position, normal, uv
        public List<int> Indices = new List<int>();

        /// <summary>
        /// Adds a triangle facing along the normal: clockwise seen from that side.
        /// </summary>
        public void Triangle(float[] a, float[] b, float[] c, float[] n, float[] uva, float[] uvb, float[] uvc)
        {
            float[] ab = Sub(b, a), ac = Sub(c, a);
            float[] cross = { ab[1] * ac[2] - ab[2] * ac[1], ab[2] * ac[0] - ab[0] * ac[2], ab[0] * ac[1] - ab[1] * ac[0] };
            if (cross[0] * n[0] + cross[1] * n[1] + cross[2] * n[2] > 0) { var t = b; b = c; c = t; var u = uvb; uvb = uvc; uvc = u; }
            foreach (var v in new[] { Tuple.Create(a, uva), Tuple.Create(b, uvb), Tuple.Create(c, uvc) })
            {
                Indices.Add(Vertices.Count);
                Vertices.Add(new[] { v.Item1[0], v.Item1[1], v.Item1[2], n[0], n[1], n[2], v.Item2[0], v.Item2[1] });
            }
        }

        public void Quad(float[] a, float[] b, float[] c, float[] d, float[] n)
        {
            Triangle(a, b, c, n, new float[] { 0, 0 }, new float[] { 1, 0 }, new float[] { 1, 1 });
            Triangle(a, c, d, n, new float[] { 0, 0 }, new float[] { 1, 1 }, new float[] { 0, 1 });
        }
    }

    static float[] Sub(float[] a, float[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }

    static Mesh Shape(string[] w)
    {
        var m = new Mesh { Name = w[1], Center = new[] { Program.F(w[2]), Program.F(w[3]), Program.F(w[4]) } };
        switch (w[0])
        {
            case "box":
                {
                    float x = Program.F(w[5]) / 2, y = Program.F(w[6]) / 2, z = Program.F(w[7]) / 2;
                    for (int axis = 0; axis < 3; axis++)
                        for (int sign = -1; sign <= 1; sign += 2)
                        {
                            float[] h = { x, y, z };
                            int u = (axis + 1) % 3, v = (axis + 2) % 3;
                            Func<float, float, float[]> corner = (su, sv) => { var p = new float[3]; p[axis] = sign * h[axis]; p[u] = su * h[u]; p[v] = sv * h[v]; return p; };
                            var n = new float[3]; n[axis] = sign;
                            m.Quad(corner(-1, -1), corner(1, -1), corner(1, 1), corner(-1, 1), n);
                        }
                    break;
                }
            case "sphere":
                {
                    float r = Program.F(w[5]); int segments = int.Parse(w[6]);
                    Func<int, int, float[]> point = (i, j) =>
                    {
                        double theta = Math.PI * i / segments, phi = 2 * Math.PI * j / segments;
                        return new[] { (float)(Math.Sin(theta) * Math.Cos(phi)), (float)Math.Cos(theta), (float)(Math.Sin(theta) * Math.Sin(phi)) };
                    };
                    Func<float[], float[]> scaled = p => new[] { p[0] * r, p[1] * r, p[2] * r };
                    for (int i = 0; i < segments; i++)
                        for (int j = 0; j < segments; j++)
                        {
                            float[] a = point(i, j), b = point(i + 1, j), c = point(i + 1, j + 1), d = point(i, j + 1);
                            float[] n = { a[0] + b[0] + c[0] + d[0], a[1] + b[1] + c[1] + d[1], a[2] + b[2] + c[2] + d[2] };
                            if (i > 0) m.Triangle(scaled(a), scaled(b), scaled(d), n, new float[] { 0, 0 }, new float[] { 0, 1 }, new float[] { 1, 0 });
                            if (i < segments - 1) m.Triangle(scaled(b), scaled(c), scaled(d), n, new float[] { 0, 1 }, new float[] { 1, 1 }, new float[] { 1, 0 });
                        }
                    break;
                }
            case "grid":
                {
                    float sx = Program.F(w[5]), sz = Program.F(w[6]); int cells = int.Parse(w[7]);
                    float[] up = { 0, 1, 0 };
                    for (int i = 0; i < cells; i++)
                        for (int j = 0; j < cells; j++)
                        {
                            float x0 = -sx / 2 + sx * i / cells, x1 = -sx / 2 + sx * (i + 1) / cells;
                            float z0 = -sz / 2 + sz * j / cells, z1 = -sz / 2 + sz * (j + 1) / cells;
                            m.Quad(new[] { x0, 0, z0 }, new[] { x1, 0, z0 }, new[] { x1, 0, z1 }, new[] { x0, 0, z1 }, up);
                        }
                    break;
                }
            case "ring":
                {
                    float inner = Program.F(w[5]), outer = Program.F(w[6]);
                    double from = Program.F(w[7]) * Math.PI / 180, to = Program.F(w[8]) * Math.PI / 180;
                    for (int s = 0; s < 4; s++)
                    {
                        double a0 = from + (to - from) * s / 4, a1 = from + (to - from) * (s + 1) / 4;
                        Func<double, float, float[]> p = (a, rr) => new[] { (float)Math.Cos(a) * rr, 0, (float)Math.Sin(a) * rr };
                        float[] up = { 0, 1, 0 };
                        m.Quad(p(a0, inner), p(a0, outer), p(a1, outer), p(a1, inner), up);
                        m.Quad(p(a0, inner), p(a0, outer), p(a1, outer), p(a1, inner), new float[] { 0, -1, 0 });
                    }
                    break;
                }
            default:
                throw new Exception("unknown mesh shape " + w[0]);
        }
        return m;
    }

    static void WriteMatrix(BinaryWriter o, float[] translation)
    {
        float[] m = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, translation[0], translation[1], translation[2], 1 };
        foreach (float f in m) o.Write(f);
    }

    public static byte[] Build(List<string[]> lines)
    {
        var meshes = lines.Select(Shape).ToList();
        string[] readers = {
            "Microsoft.Xna.Framework.Content.ModelReader",
            "Microsoft.Xna.Framework.Content.StringReader",
            "Microsoft.Xna.Framework.Content.VertexBufferReader",
            "Microsoft.Xna.Framework.Content.IndexBufferReader",
            "Microsoft.Xna.Framework.Content.VertexDeclarationReader" };
        return Program.Xnb(readers, o =>
        {
            o.Write7BitEncodedInt(1);
            // Bone 0 is the root; bone i + 1 belongs to mesh i.
            o.Write((uint)(meshes.Count + 1));
            o.Write7BitEncodedInt(2); o.Write("Root"); WriteMatrix(o, new float[3]);
            foreach (Mesh m in meshes) { o.Write7BitEncodedInt(2); o.Write(m.Name); WriteMatrix(o, m.Center); }
            o.Write((byte)0); o.Write((uint)meshes.Count);
            for (int i = 0; i < meshes.Count; i++) o.Write((byte)(i + 2));
            foreach (Mesh m in meshes) { o.Write((byte)1); o.Write((uint)0); }

            o.Write(meshes.Count);
            for (int i = 0; i < meshes.Count; i++)
            {
                Mesh m = meshes[i];
                o.Write7BitEncodedInt(2); o.Write(m.Name);
                o.Write((byte)(i + 2));
                float radius = m.Vertices.Max(v => (float)Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]));
                o.Write(0f); o.Write(0f); o.Write(0f); o.Write(radius);
                o.Write7BitEncodedInt(0);
                o.Write(1);
                o.Write(0); o.Write(m.Vertices.Count); o.Write(0); o.Write(m.Indices.Count / 3);
                o.Write7BitEncodedInt(0);
                // Shared resources: vertex buffer 2i+1, index buffer 2i+2, no effect.
                o.Write7BitEncodedInt(2 * i + 1); o.Write7BitEncodedInt(2 * i + 2); o.Write7BitEncodedInt(0);
            }
            o.Write((byte)1);
            o.Write7BitEncodedInt(0);
        }, o =>
        {
            foreach (Mesh m in meshes)
            {
                o.Write7BitEncodedInt(3);
                int[] usage = { 0, 3, 2, 5, 4 }, format = { 2, 2, 1, 2, 2 }, offset = { 0, 12, 24, 32, 44 };
                o.Write(56); o.Write(5);
                for (int e = 0; e < 5; e++) { o.Write(offset[e]); o.Write(format[e]); o.Write(usage[e]); o.Write(0); }
                o.Write((uint)m.Vertices.Count);
                foreach (float[] v in m.Vertices)
                {
                    for (int k = 0; k < 8; k++) o.Write(v[k]);
                    // Tangent and binormal complete a frame around the normal.
                    float[] t = Math.Abs(v[4]) > 0.9f ? new float[] { 1, 0, 0 } : new float[] { -v[5], 0, v[3] };
                    float[] b = { v[4] * t[2] - v[5] * t[1], v[5] * t[0] - v[3] * t[2], v[3] * t[1] - v[4] * t[0] };
                    foreach (float f in t) o.Write(f);
                    foreach (float f in b) o.Write(f);
                }
                o.Write7BitEncodedInt(4);
                o.Write(m.Vertices.Count > 65535 ? false : true);
                if (m.Vertices.Count > 65535) { o.Write(m.Indices.Count * 4); foreach (int i in m.Indices) o.Write(i); }
                else { o.Write(m.Indices.Count * 2); foreach (int i in m.Indices) o.Write((ushort)i); }
            }
        }, 2 * meshes.Count);
    }
}
