/*
 * Writes XNB content files. Each public writer produces its object bytes in a lambda passed to
 * Save. Save prefixes the reader list and shared-object count, then wraps everything in a header
 * that records the total length. Inside a body, the number written before each object is its
 * reader's position in the readers array plus one, and 0 writes a null. Shared objects are written
 * after the primary object and are referenced by number. AssetPath maps backslash-separated asset
 * names under OutputFolder, so OutputFolder must be set before any writer runs.
 */
using System;
using System.IO;
using System.Text;

namespace ContentGenerator
{
    // XNB files as the XNA 4.0 content readers take them: header, reader list, primary object, shared objects.
    static class Xnb
    {
        /// <summary>
        /// Assembly suffixes appended to reader type names to form assembly-qualified names.
        /// </summary>
        const string Framework = ", Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
        const string Graphics = ", Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553";
        const string Mscorlib = ", mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        /// <summary>
        /// Namespace prefix shared by every content reader name.
        /// </summary>
        const string P = "Microsoft.Xna.Framework.Content.";

        /// <summary>
        /// Required before any call that goes through AssetPath.
        /// </summary>
        public static string OutputFolder;

        // Writes <OutputFolder>/<asset>.xnb; the body writes the primary object (with its reader index) and then the shared objects.
        static void Save(string asset, string[] readers, int sharedCount, Action<BinaryWriter> body)
        {
            // The content is assembled in memory first so its length is known before the header is
            // written.
            var content = new MemoryStream();
            using (var w = new BinaryWriter(content, Encoding.UTF8, true))
            {
                // Each reader name is followed by an int version of 0.
                w.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    w.Write(reader);
                    w.Write(0);
                }
                // Models pass 3 for their vertex buffer, index buffer and effect; all other
                // writers pass 0.
                w.Write7BitEncodedInt(sharedCount);
                body(w);
            }

            string path = AssetPath(asset, ".xnb");
            // Asset names contain subfolders, so the folder is created before the file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("XNB"));
                w.Write((byte)'d');                      // DesktopGL
                w.Write((byte)5);                        // XNB version of XNA 4.0
                w.Write((byte)0);                        // Reach profile, not compressed
                // The 10 header bytes are 3 for the magic, 1 each for platform, version and flags,
                // and 4 for this length, so the value is the full file size.
                w.Write((int)(10 + content.Length));
                // Rewinds the stream, because writing left its position at the end.
                content.Position = 0;
                content.CopyTo(w.BaseStream);
            }
        }

        public static string AssetPath(string asset, string extension)
        {
            // For example, asset "images\fixed\disk" with ".xnb" becomes
            // <OutputFolder>/images/fixed/disk.xnb on a system whose separator is '/'.
            return Path.Combine(OutputFolder, asset.Replace('\\', Path.DirectorySeparatorChar)) + extension;
        }

        // Colour texture, every pixel transparent black (premultiplied alpha), or opaque white.
        public static void Texture(string asset, int width, int height, bool white = false)
        {
            // Four bytes per pixel, so 1280×720 takes 3,686,400 bytes; a new array is already all
            // zero.
            byte[] rgba = new byte[width * height * 4];
            if (white) Array.Fill(rgba, (byte)255);
            Save(asset, new[] { P + "Texture2DReader" + Graphics }, 0, w =>
            {
                // Reader 1 is Texture2DReader.
                w.Write7BitEncodedInt(1);
                WriteTexture(w, width, height, rgba);
            });
        }

        static void WriteTexture(BinaryWriter w, int width, int height, byte[] rgba)
        {
            // The single mip level is written as its byte length followed by the raw RGBA bytes.
            w.Write(0);             // SurfaceFormat.Color
            w.Write(width);
            w.Write(height);
            w.Write(1);             // mip levels
            w.Write(rgba.Length);
            w.Write(rgba);
        }

        // Bitmap font for ASCII 32-126 drawn from the 8x8 table, each font pixel a scale x scale block.
        // Glyphs are as wide as their ink with one font pixel after them; '?' stands for characters the font lacks.
        public static void Font(string asset, int scale)
        {
            // At scale 2, each cell is 16 px, the atlas is 256 wide, and (95+15)/16 = 6 rows make
            // it 96 high.
            const int first = 32, count = 95, perRow = 16;
            int cell = 8 * scale;
            int atlasWidth = perRow * cell, atlasHeight = (count + perRow - 1) / perRow * cell;
            byte[] atlas = new byte[atlasWidth * atlasHeight * 4];
            var bounds = new int[count][];
            var cropping = new int[count][];
            var kerning = new float[count][];
            int lineSpacing = 10 * scale + 2;

            for (int c = 0; c < count; c++)
            {
                // Entry c is the character first + c.
                ulong rows = Font8x8.Glyphs[c];
                // left starts past the right edge and right before the left edge, so the scan
                // narrows them to the inked columns.
                int left = 8, right = -1;
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                        if (Font8x8.Pixel(rows, x, y))
                        {
                            left = Math.Min(left, x);
                            right = Math.Max(right, x);
                        }
                // right stays −1 only when no pixel is set; columns 0-2 then give a width of 3
                // font pixels.
                if (right < 0)      // space: no ink, half a cell wide
                {
                    left = 0;
                    right = 2;
                }

                // Sixteen cells per row: c = 33 sits in column 1 of row 2, at (cell, 2 × cell).
                int cellX = c % perRow * cell, cellY = c / perRow * cell;
                // Each atlas pixel maps back to font pixel (x/scale, y/scale), so every font pixel
                // becomes a scale × scale block.
                for (int y = 0; y < 8 * scale; y++)
                    for (int x = 0; x < 8 * scale; x++)
                        if (Font8x8.Pixel(rows, x / scale, y / scale))
                            Array.Fill(atlas, (byte)255, ((cellY + y) * atlasWidth + cellX + x) * 4, 4);

                // For example, ink in columns 1..6 at scale 3 gives a width of 18.
                int width = (right - left + 1) * scale;
                // The source rectangle starts at the leftmost inked column and spans the full cell
                // height.
                bounds[c] = new[] { cellX + left * scale, cellY, width, cell };
                // The cropping rectangle shifts the glyph down by one font pixel and matches the
                // glyph's width and height.
                cropping[c] = new[] { 0, scale, width, cell };
                // Left bearing 0, glyph width, and a right bearing of one font pixel.
                kerning[c] = new float[] { 0, width, scale };
            }

            string rectangleList = P + "ListReader`1[[Microsoft.Xna.Framework.Rectangle" + Framework + "]]";
            string charList = P + "ListReader`1[[System.Char" + Mscorlib + "]]";
            string vector3List = P + "ListReader`1[[Microsoft.Xna.Framework.Vector3" + Framework + "]]";
            // Reader numbers are 1 SpriteFont, 2 Texture2D, 3 List<Rectangle>, 4 Rectangle, 5
            // List<char>, 6 Char, 7 List<Vector3> and 8 Vector3. The body writes only the list
            // readers, whose elements follow inline.
            Save(asset, new[]
            {
                P + "SpriteFontReader" + Graphics, P + "Texture2DReader" + Graphics,
                rectangleList, P + "RectangleReader" + Framework,
                charList, P + "CharReader" + Framework,
                vector3List, P + "Vector3Reader" + Framework,
            }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                WriteTexture(w, atlasWidth, atlasHeight, atlas);
                foreach (int[][] list in new[] { bounds, cropping })
                {
                    w.Write7BitEncodedInt(3);
                    // Each list is its count followed by four ints per rectangle, in x, y, width,
                    // height order.
                    w.Write(count);
                    foreach (int[] r in list)
                        foreach (int v in r)
                            w.Write(v);
                }
                w.Write7BitEncodedInt(5);
                w.Write(count);
                for (int c = 0; c < count; c++)
                    w.Write((char)(first + c));
                w.Write(lineSpacing);
                w.Write(0f);        // spacing
                w.Write7BitEncodedInt(7);
                w.Write(count);
                foreach (float[] k in kerning)
                    foreach (float v in k)
                        w.Write(v);
                // true marks that a default character follows.
                w.Write(true);
                w.Write('?');
            });
        }

        // A tenth of a second of silence: 22050 Hz, mono, 16-bit PCM.
        public static void SoundEffect(string asset)
        {
            // samples is 2205, a tenth of a second.
            const int rate = 22050, samples = rate / 10;
            Save(asset, new[] { P + "SoundEffectReader" + Framework }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // 18 is the byte size of the format block that follows: 2+2+4+4+2+2+2.
                w.Write(18);
                w.Write((ushort)1);     // PCM
                w.Write((ushort)1);     // channels
                w.Write(rate);
                w.Write(rate * 2);      // bytes per second
                w.Write((ushort)2);     // block align
                w.Write((ushort)16);    // bits per sample
                // Extra format bytes: none.
                w.Write((ushort)0);
                // 4410 zero bytes, which is silence for 16-bit signed PCM.
                w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
                w.Write(0);             // loop start
                w.Write(samples);       // loop length
                // Duration in ms: 2205 × 1000 / 22050 = 100.
                w.Write(samples * 1000 / rate);
            });
        }

        // Song pointing at <name>.ogg beside the .xnb; the .ogg is written here too.
        public static void Song(string asset, byte[] ogg, int durationMs)
        {
            // Every song receives the same .ogg bytes.
            File.WriteAllBytes(AssetPath(asset, ".ogg"), ogg);
            Save(asset, new[] { P + "SongReader" + Framework, P + "Int32Reader" }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // Only the file name is stored, so the song's audio file is found beside its .xnb.
                w.Write(Path.GetFileName(AssetPath(asset, ".ogg")));
                // The duration is a separate object read by reader 2, Int32Reader.
                w.Write7BitEncodedInt(2);
                w.Write(durationMs);
            });
        }

        // One bone, one mesh with one part: a box from min to max (24 VertexPositionNormalTexture vertices,
        // 36 16-bit indices) drawn by a BasicEffect with the given diffuse colour.
        public static void Model(string asset, float[] min, float[] max, float[] diffuse)
        {
            var vertices = new MemoryStream();
            var vw = new BinaryWriter(vertices);
            var indices = new MemoryStream();
            var iw = new BinaryWriter(indices);
            int vertexCount = 0;
            // Three axes × two sides give 6 faces with 4 vertices and 6 indices each, so 24
            // vertices and 36 indices.
            for (int axis = 0; axis < 3; axis++)
                for (int side = 0; side < 2; side++)
                {
                    // u and v are the face's other two axes; axis 0 gives u = 1 and v = 2.
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    float[] normal = new float[3];
                    normal[axis] = side == 0 ? -1 : 1;
                    var corners = new float[4][];
                    for (int k = 0; k < 4; k++)
                    {
                        corners[k] = new float[3];
                        corners[k][axis] = side == 0 ? min[axis] : max[axis];
                        // Corners 0..3 run (min u, min v), (max u, min v), (max u, max v), (min u,
                        // max v) around the face.
                        corners[k][u] = (k == 1 || k == 2) ? max[u] : min[u];
                        corners[k][v] = (k >= 2) ? max[v] : min[v];
                    }
                    // XNA culls counter-clockwise triangles: front faces wind clockwise seen from outside.
                    float[] e1 = Sub(corners[1], corners[0]), e2 = Sub(corners[2], corners[0]);
                    // This is the cross product of the two edges dotted with the normal. For the
                    // +x face, it equals dy × dz > 0, meaning the corners are counter-clockwise
                    // seen from outside, so they are reversed.
                    float facing = (e1[1] * e2[2] - e1[2] * e2[1]) * normal[0] + (e1[2] * e2[0] - e1[0] * e2[2]) * normal[1] + (e1[0] * e2[1] - e1[1] * e2[0]) * normal[2];
                    if (facing > 0)
                        Array.Reverse(corners);
                    // UVs are assigned by position after any reversal, not by corner.
                    float[][] uv = { new float[] { 0, 1 }, new float[] { 1, 1 }, new float[] { 1, 0 }, new float[] { 0, 0 } };
                    for (int k = 0; k < 4; k++)
                    {
                        foreach (float f in corners[k]) vw.Write(f);
                        foreach (float f in normal) vw.Write(f);
                        vw.Write(uv[k][0]);
                        vw.Write(uv[k][1]);
                    }
                    // Two triangles, 0-1-2 and 0-2-3, offset by the face's first vertex.
                    foreach (int k in new[] { 0, 1, 2, 0, 2, 3 })
                        iw.Write((ushort)(vertexCount + k));
                    vertexCount += 4;
                }

            // The bounding sphere has the box centre and the half-diagonal as its radius. For the
            // car, the centre is (0, 0.08, −0.045) and the radius is √0.061225 ≈ 0.247.
            float cx = (min[0] + max[0]) / 2, cy = (min[1] + max[1]) / 2, cz = (min[2] + max[2]) / 2;
            float radius = MathF.Sqrt(Square(max[0] - cx) + Square(max[1] - cy) + Square(max[2] - cz));
            // With an empty extension, this gives the asset's last name part; "models\car" yields
            // "car".
            string meshName = Path.GetFileName(AssetPath(asset, ""));

            // Reader numbers are 1 Model, 2 String, 3 VertexDeclaration, 4 VertexBuffer, 5
            // IndexBuffer and 6 BasicEffect. The 3 shared objects follow the model.
            Save(asset, new[]
            {
                P + "ModelReader" + Graphics, P + "StringReader" + Framework, P + "VertexDeclarationReader" + Graphics,
                P + "VertexBufferReader" + Graphics, P + "IndexBufferReader" + Graphics, P + "BasicEffectReader" + Graphics,
            }, 3, w =>
            {
                w.Write7BitEncodedInt(1);
                // Bone count, then each bone's name as a String object.
                w.Write(1u);                            // bones
                w.Write7BitEncodedInt(2);
                w.Write("Root");
                foreach (float f in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 })
                    w.Write(f);
                // Bone references are single bytes where 0 means none and 1 means the first bone.
                w.Write((byte)0);                       // root has no parent
                w.Write(0u);                            // and no children
                w.Write(1);                             // meshes
                w.Write7BitEncodedInt(2);
                w.Write(meshName);
                w.Write((byte)1);                       // parent bone: Root
                // Bounding sphere centre x, y, z and radius.
                w.Write(cx); w.Write(cy); w.Write(cz); w.Write(radius);
                w.Write7BitEncodedInt(0);               // mesh tag
                w.Write(1);                             // parts
                w.Write(0);                             // vertex offset
                w.Write(vertexCount);
                w.Write(0);                             // start index
                // 24 / 4 × 2 = 12 triangles.
                w.Write(vertexCount / 4 * 2);           // primitives
                w.Write7BitEncodedInt(0);               // part tag
                w.Write7BitEncodedInt(1);               // shared vertex buffer
                w.Write7BitEncodedInt(2);               // shared index buffer
                w.Write7BitEncodedInt(3);               // shared effect
                w.Write((byte)1);                       // root bone
                w.Write7BitEncodedInt(0);               // model tag

                // First shared object: a vertex buffer whose declaration is written inline. The
                // stride is 8 floats × 4 bytes = 32.
                w.Write7BitEncodedInt(4);
                w.Write(32);                            // stride
                w.Write(3);
                // Each element is offset, format, usage and usage index; the usages Position 0,
                // Normal 3 and TextureCoordinate 2 match the values in Effects.
                foreach (int v in new[] { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0 })   // position, normal, texture coordinate
                    w.Write(v);
                // Vertex count, then the raw vertex bytes in declaration order.
                w.Write((uint)vertexCount);
                w.Write(vertices.ToArray());

                w.Write7BitEncodedInt(5);
                w.Write(true);                          // 16-bit indices
                // Byte length of the indices: 36 × 2 = 72.
                w.Write((int)indices.Length);
                w.Write(indices.ToArray());

                w.Write7BitEncodedInt(6);
                // The empty string is the texture reference, so the effect has no texture.
                w.Write("");                            // no texture
                foreach (float f in diffuse) w.Write(f);
                foreach (float f in new float[] { 0, 0, 0, 0, 0, 0 }) w.Write(f);   // emissive, specular
                w.Write(16f);                           // specular power
                w.Write(1f);                            // alpha
                w.Write(false);                         // vertex colours
            });
        }

        // Effect wrapping an MGFX blob.
        public static void Effect(string asset, byte[] mgfx)
        {
            Save(asset, new[] { P + "EffectReader" + Graphics }, 0, w =>
            {
                w.Write7BitEncodedInt(1);
                // The blob's byte length is written as an int before the bytes themselves.
                w.Write(mgfx.Length);
                w.Write(mgfx);
            });
        }

        /// <summary>
        /// Component-wise difference a − b of two 3-vectors.
        /// </summary>
        static float[] Sub(float[] a, float[] b)
        {
            return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        }

        static float Square(float f)
        {
            return f * f;
        }
    }
}
