/*
 * Builds MonoGame MGFX effect blobs in memory. Each static factory creates an Effects instance,
 * registers parameters, packs some of them into constant buffers and generates GLSL vertex and
 * pixel shaders that read those buffers. It then pairs shaders into techniques and calls Build.
 * Parameters, buffers, shaders and techniques refer to each other by list index, so the order of
 * the Parameter, ConstantBuffer and AddShader calls fixes the indices written to the binary and
 * the indices the game uses. Build serialises the lists, hashes the result into a key and prefixes
 * a header. WriteAll passes each blob to Xnb.Effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGenerator
{
    // MonoGame MGFX (version 10, OpenGL) effects with GLSL 1.10 shaders. Each effect declares the parameters and
    // techniques the game sets, in the order the game indexes them, and draws flat colour (or nothing).
    sealed class Effects
    {
        /// <summary>
        /// Kind sets a parameter's register size in ConstantBuffer (64 bytes for Matrix, 16
        /// otherwise). It also sets the class, type, rows, columns and initial value that Build
        /// writes.
        /// </summary>
        public enum Kind { Matrix, Vector3, Vector4, Float, Texture2D }

        // VertexElementUsage values
        const byte Position = 0, Color = 1, TextureCoordinate = 2, Normal = 3;

        /// <summary>
        /// One GLSL shader plus the bindings Build writes after its source.
        /// </summary>
        sealed class Shader
        {
            /// <summary>
            /// Build writes this flag first for each shader: true for vertex, false for pixel.
            /// </summary>
            public bool vertex;
            public string glsl;
            /// <summary>
            /// Indices into the effect's cbuffers list. Build writes each one as a byte, so an
            /// index must stay below 256.
            /// </summary>
            public List<int> cbuffers = new List<int>();
            /// <summary>
            /// A sampler's position in this list becomes both its texture slot and its sampler slot
            /// in Build; parameter is the index of the Texture2D parameter it samples.
            /// </summary>
            public List<(string name, int parameter)> samplers = new List<(string, int)>();
            public List<(string name, byte usage, byte index)> attributes = new List<(string, byte, byte)>();
        }

        /// <summary>
        /// The position in this list is the parameter index that constant buffers, samplers and the
        /// game's Parameters[j] refer to.
        /// </summary>
        readonly List<(string name, Kind kind)> parameters = new List<(string, Kind)>();
        /// <summary>
        /// Size is in bytes; each member pairs a parameter index with its byte offset inside the
        /// buffer.
        /// </summary>
        readonly List<(string name, int size, List<(int parameter, int offset)> members)> cbuffers = new List<(string, int, List<(int, int)>)>();
        readonly List<Shader> shaders = new List<Shader>();
        /// <summary>
        /// Indices into shaders; each technique gets exactly one pass in Build.
        /// </summary>
        readonly List<(string name, int vertexShader, int pixelShader)> techniques = new List<(string, int, int)>();

        /// <summary>
        /// Appended to every vertex shader: multiplies y by posFixup.y, shifts xy by posFixup.zw
        /// scaled by w, and remaps z so that 0..w becomes -w..w.
        /// </summary>
        const string VertexEnd = "    gl_Position.y = gl_Position.y * posFixup.y;\n    gl_Position.xy += posFixup.zw * gl_Position.ww;\n    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n";

        /// <summary>
        /// Appends the parameter and returns its index, so call order determines the index.
        /// </summary>
        int Parameter(string name, Kind kind)
        {
            parameters.Add((name, kind));
            return parameters.Count - 1;
        }

        // A cbuffer holding the given parameters one after another, each starting on a 16-byte register.
        int ConstantBuffer(string name, params int[] members)
        {
            // Example: members (Matrix, Vector3) get offsets 0 and 64 and a size of 80 bytes,
            // which is the 5 registers that Powerups declares as vs_uniforms_vec4[5].
            var list = new List<(int, int)>();
            int offset = 0;
            foreach (int p in members)
            {
                list.Add((p, offset));
                // A matrix takes four 16-byte registers; every other kind takes one register, even
                // a Float.
                offset += parameters[p].kind == Kind.Matrix ? 64 : 16;
            }
            cbuffers.Add((name, offset, list));
            return cbuffers.Count - 1;
        }

        /// <summary>
        /// Returns the new shader's index, which techniques refer to.
        /// </summary>
        int AddShader(Shader shader)
        {
            shaders.Add(shader);
            return shaders.Count - 1;
        }

        // A vertex shader transforming vs_v0 by the matrix in registers [row .. row+3] of vs_uniforms_vec4 (the
        // expression "row" may read the attributes), passing on a colour.
        int VertexShader(int cbuffer, int registers, string row, string colour, params (string name, byte usage, byte index)[] attributes)
        {
            // registers is passed separately from the cbuffer and must match its size divided by
            // 16. Instanced passes items * 4 for items matrices.
            var glsl = new StringBuilder();
            glsl.Append("uniform vec4 vs_uniforms_vec4[" + registers + "];\nuniform vec4 posFixup;\n");
            foreach (var a in attributes)
                glsl.Append("attribute vec4 " + a.name + ";\n");
            glsl.Append("varying vec4 vColor;\nvarying vec4 vTexCoord;\n\nvoid main()\n{\n");
            // r is the first register of the matrix. p takes the position's xyz with w forced to
            // 1, so the matrix's translation applies.
            glsl.Append("    int r = " + row + ";\n    vec4 p = vec4(vs_v0.xyz, 1.0);\n");
            // Each clip-space component is the dot product of p with one of the four registers
            // r..r+3.
            glsl.Append("    gl_Position = vec4(dot(p, vs_uniforms_vec4[r]), dot(p, vs_uniforms_vec4[r + 1]), dot(p, vs_uniforms_vec4[r + 2]), dot(p, vs_uniforms_vec4[r + 3]));\n");
            // vTexCoord is zeroed because every pixel shader declares it as a varying, even when
            // it does not read it.
            glsl.Append("    vColor = " + colour + ";\n    vTexCoord = vec4(0.0);\n");
            glsl.Append(VertexEnd + "}\n");
            var shader = new Shader { vertex = true, glsl = glsl.ToString() };
            // Each generated vertex shader is bound to exactly one constant buffer.
            shader.cbuffers.Add(cbuffer);
            shader.attributes.AddRange(attributes);
            return AddShader(shader);
        }

        /// <summary>
        /// A value of -1 for cbuffer or texture means the pixel shader has no uniform array or no
        /// sampler. Only one sampler, ps_s0, can be declared.
        /// </summary>
        int PixelShader(string body, int cbuffer = -1, int registers = 0, int texture = -1)
        {
            // The precision line is compiled only under GL_ES; desktop GLSL skips it.
            var glsl = new StringBuilder("#ifdef GL_ES\nprecision mediump float;\n#endif\n\n");
            if (cbuffer >= 0)
                glsl.Append("uniform vec4 ps_uniforms_vec4[" + registers + "];\n");
            if (texture >= 0)
                glsl.Append("uniform sampler2D ps_s0;\n");
            // body is inserted verbatim between the braces, so it must supply its own indentation
            // and trailing newline.
            glsl.Append("varying vec4 vColor;\nvarying vec4 vTexCoord;\n\nvoid main()\n{\n" + body + "}\n");
            var shader = new Shader { vertex = false, glsl = glsl.ToString() };
            if (cbuffer >= 0)
                shader.cbuffers.Add(cbuffer);
            if (texture >= 0)
                shader.samplers.Add(("ps_s0", texture));
            return AddShader(shader);
        }

        /// <summary>
        /// Writes constant buffers, then shaders, then parameters, then techniques, so the indices
        /// stored in earlier sections refer to entries written later.
        /// </summary>
        byte[] Build()
        {
            var body = new MemoryStream();
            // leaveOpen is true so that body can still be read after the writer is disposed, both
            // for hashing and for copying into blob.
            using (var w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                w.Write(cbuffers.Count);
                foreach (var c in cbuffers)
                {
                    w.Write(c.name);
                    // Buffer size is written as a short and each member offset as a ushort.
                    w.Write((short)c.size);
                    w.Write(c.members.Count);
                    foreach (var m in c.members)
                    {
                        w.Write(m.parameter);
                        w.Write((ushort)m.offset);
                    }
                }

                w.Write(shaders.Count);
                foreach (Shader s in shaders)
                {
                    w.Write(s.vertex);
                    // The GLSL source is written as ASCII bytes preceded by their length.
                    byte[] code = Encoding.ASCII.GetBytes(s.glsl);
                    w.Write(code.Length);
                    w.Write(code);
                    w.Write((byte)s.samplers.Count);
                    for (int i = 0; i < s.samplers.Count; i++)
                    {
                        w.Write((byte)0);           // 2D
                        w.Write((byte)i);           // texture slot
                        w.Write((byte)i);           // sampler slot
                        w.Write(false);             // no sampler state
                        w.Write(s.samplers[i].name);
                        // The sampled parameter index is truncated to a byte.
                        w.Write((byte)s.samplers[i].parameter);
                    }
                    w.Write((byte)s.cbuffers.Count);
                    foreach (int c in s.cbuffers)
                        w.Write((byte)c);
                    w.Write((byte)s.attributes.Count);
                    foreach (var a in s.attributes)
                    {
                        w.Write(a.name);
                        w.Write(a.usage);
                        w.Write(a.index);
                        w.Write((short)0);
                    }
                }

                // Parameter order here must match the indices used by the cbuffer members and
                // samplers written above.
                w.Write(parameters.Count);
                foreach (var p in parameters)
                {
                    // class, type, rows, columns, initial values
                    (byte cls, byte type, byte rows, byte columns, float[] value) shape = p.kind switch
                    {
                        Kind.Matrix => ((byte)2, (byte)3, (byte)4, (byte)4, new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }),
                        Kind.Vector3 => ((byte)1, (byte)3, (byte)1, (byte)3, new float[3]),
                        Kind.Vector4 => ((byte)1, (byte)3, (byte)1, (byte)4, new float[4]),
                        Kind.Float => ((byte)0, (byte)3, (byte)1, (byte)1, new float[1]),
                        _ => ((byte)3, (byte)7, (byte)0, (byte)0, new float[0]),
                    };
                    // Matrices start as identity, vectors and floats as zeros, and textures carry
                    // no initial values.
                    w.Write(shape.cls);
                    w.Write(shape.type);
                    w.Write(p.name);
                    w.Write("");                    // semantic
                    w.Write(0);                     // annotations
                    w.Write(shape.rows);
                    w.Write(shape.columns);
                    w.Write(0);                     // array elements
                    w.Write(0);                     // struct members
                    // The number of floats equals rows × columns, or 0 for a texture, so the
                    // reader knows how many to consume.
                    foreach (float f in shape.value)
                        w.Write(f);
                }

                // Each technique writes one pass named P0, followed by its vertex and pixel shader
                // indices.
                w.Write(techniques.Count);
                foreach (var t in techniques)
                {
                    w.Write(t.name);
                    w.Write(0);                     // annotations
                    w.Write(1);                     // passes
                    w.Write("P0");
                    w.Write(0);
                    w.Write(t.vertexShader);
                    w.Write(t.pixelShader);
                    w.Write(false);                 // blend, depth-stencil and rasterizer states are left to the game
                    w.Write(false);
                    w.Write(false);
                }
                // The body ends with a second MGFX tag after the techniques.
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
            }

            // The effect key must differ between different effects: MonoGame caches effects by it.
            uint key = 2166136261;
            // XORs each body byte into the key and then multiplies, wrapping modulo 2^32 under
            // C#'s default unchecked arithmetic. Any change in any byte therefore almost surely
            // changes the key.
            foreach (byte b in body.ToArray())
                key = (key ^ b) * 16777619;

            // The header holds the magic, a version byte, a platform byte and the key, followed by
            // the body bytes unchanged.
            var blob = new MemoryStream();
            using (var w = new BinaryWriter(blob))
            {
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                w.Write((byte)10);                  // MGFX version of MonoGame 3.8.1
                w.Write((byte)0);                   // OpenGL
                // The cast reinterprets the uint's bits as an int, so keys above int.MaxValue are
                // written as negative numbers with the same bytes.
                w.Write((int)key);
                w.Write(body.ToArray());
            }
            return blob.ToArray();
        }

        // effects\cars, effects\wheels, effects\steeringwheels: DrawCars sets Parameters[j] (world-view-projection of
        // item j) and Parameters[j + count] (world of car j), and "carTexture"/"wheelTexture" by name. The vertices carry the
        // item index + 0.5 in a texture coordinate (carVertexDeclaration: TEXCOORD1; steering wheels: TEXCOORD0).
        static byte[] Instanced(string prefix, int items, string textureName, byte indexCoordinate, string colour)
        {
            // For cars (items 8), the WVP matrices take indices 0-7, carWorld0-7 take 8-15 and the
            // texture takes 16. For wheels (items 32), carWorld starts at 32.
            var e = new Effects();
            var wvp = new int[items];
            for (int i = 0; i < items; i++)
                wvp[i] = e.Parameter(prefix + "WorldViewProjection" + i, Kind.Matrix);
            for (int i = 0; i < 8; i++)
                e.Parameter("carWorld" + i, Kind.Matrix);
            if (textureName != null)
                e.Parameter(textureName, Kind.Texture2D);

            // Only the WVP matrices go into the buffer: items × 64 bytes, or items × 4 registers.
            // The carWorld matrices and the texture are never read by the shaders.
            int cb = e.ConstantBuffer("vs_uniforms_vec4", wvp);
            // The attribute is named after its vertex slot: TEXCOORD1 becomes vs_v3 and TEXCOORD0
            // becomes vs_v2.
            string index = indexCoordinate == 1 ? "vs_v3" : "vs_v2";
            var attributes = new List<(string, byte, byte)> { ("vs_v0", Position, 0), ("vs_v1", Normal, 0) };
            attributes.Add((index, TextureCoordinate, indexCoordinate));
            // The index coordinate is clamped to [0, items − 0.5], truncated to an int and
            // multiplied by 4. With 8 items, 3.5 gives register 12 and anything above 7.5 gives
            // register 28. InvariantCulture keeps a dot as the GLSL decimal separator.
            int vs = e.VertexShader(cb, items * 4, "int(clamp(" + index + ".x, 0.0, " + (items - 0.5f).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ")) * 4",
                "vec4(" + colour + " * (0.55 + 0.45 * abs(vs_v1.y)), 1.0)", attributes.ToArray());
            // The pixel shader only outputs the interpolated colour; the shading comes from the
            // normal's y term, which gives 0.55 of the base colour on side faces and full colour
            // where |normal.y| is 1.
            int ps = e.PixelShader("    gl_FragColor = vColor;\n");
            e.techniques.Add(("Draw", vs, ps));
            return e.Build();
        }

        // effects\powerups: Powerups sets these by name and draws with Techniques[0] (depth-tested) and Techniques[1].
        // Each vertex is the model position plus the powerup's centre (POSITION1); TEXCOORD1.y is its alpha.
        static byte[] Powerups()
        {
            var e = new Effects();
            int viewProjection = e.Parameter("xViewProjection", Kind.Matrix);
            e.Parameter("xRotateY", Kind.Matrix);
            e.Parameter("xRotateAll", Kind.Matrix);
            int hover = e.Parameter("hoverHeight", Kind.Vector3);
            e.Parameter("UVScrollAmount", Kind.Float);
            e.Parameter("powerupTexture", Kind.Texture2D);

            int cb = e.ConstantBuffer("vs_uniforms_vec4", viewProjection, hover);
            // Written by hand rather than with VertexShader because the position sums two
            // attributes and a uniform. With hover at byte offset 64, it sits in register 4, and
            // only its xyz is read.
            string glsl =
                "uniform vec4 vs_uniforms_vec4[5];\nuniform vec4 posFixup;\n" +
                "attribute vec4 vs_v0;\nattribute vec4 vs_v2;\nattribute vec4 vs_v4;\n" +
                "varying vec4 vColor;\nvarying vec4 vTexCoord;\n\nvoid main()\n{\n" +
                "    vec4 p = vec4(vs_v0.xyz + vs_v2.xyz + vs_uniforms_vec4[4].xyz, 1.0);\n" +
                "    gl_Position = vec4(dot(p, vs_uniforms_vec4[0]), dot(p, vs_uniforms_vec4[1]), dot(p, vs_uniforms_vec4[2]), dot(p, vs_uniforms_vec4[3]));\n" +
                "    vColor = vec4(1.0, 0.8, 0.1, 1.0) * clamp(vs_v4.y, 0.0, 1.0);\n    vTexCoord = vec4(0.0);\n" +
                VertexEnd + "}\n";
            // Binds the 5-register buffer and the three attributes: POSITION0, POSITION1 and
            // TEXCOORD1.
            var shader = new Shader { vertex = true, glsl = glsl };
            shader.cbuffers.Add(cb);
            shader.attributes.Add(("vs_v0", Position, 0));
            shader.attributes.Add(("vs_v2", Position, 1));
            shader.attributes.Add(("vs_v4", TextureCoordinate, 1));
            int vs = e.AddShader(shader);
            // The colour is a fixed yellow-orange whose four components, alpha included, are
            // scaled by TEXCOORD1.y clamped to 0..1.
            int ps = e.PixelShader("    gl_FragColor = vColor;\n");
            // Both techniques share the same shader pair, and Build writes no depth-stencil state.
            // Any depth difference between them therefore comes from render state set outside the
            // effect.
            e.techniques.Add(("ZBuffer", vs, ps));
            e.techniques.Add(("NoZBuffer", vs, ps));
            return e.Build();
        }

        // effects\fixed\particles: the particle texture tinted by the vertex colour and "diffuseMultiplier".
        static byte[] Particles()
        {
            // Only xViewProjection and diffuseMultiplier go into buffers; cameraPosition is
            // registered but no shader reads it.
            var e = new Effects();
            int viewProjection = e.Parameter("xViewProjection", Kind.Matrix);
            e.Parameter("cameraPosition", Kind.Vector3);
            int diffuse = e.Parameter("diffuseMultiplier", Kind.Float);
            int texture = e.Parameter("particleTexture", Kind.Texture2D);

            int vsBuffer = e.ConstantBuffer("vs_uniforms_vec4", viewProjection);
            // A float still takes a full register, so the pixel shader reads diffuseMultiplier
            // from ps_uniforms_vec4[0].x.
            int psBuffer = e.ConstantBuffer("ps_uniforms_vec4", diffuse);
            string glsl =
                "uniform vec4 vs_uniforms_vec4[4];\nuniform vec4 posFixup;\n" +
                "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\n" +
                "varying vec4 vColor;\nvarying vec4 vTexCoord;\n\nvoid main()\n{\n" +
                "    vec4 p = vec4(vs_v0.xyz, 1.0);\n" +
                "    gl_Position = vec4(dot(p, vs_uniforms_vec4[0]), dot(p, vs_uniforms_vec4[1]), dot(p, vs_uniforms_vec4[2]), dot(p, vs_uniforms_vec4[3]));\n" +
                "    vColor = vs_v2;\n    vTexCoord = vs_v1;\n" +
                VertexEnd + "}\n";
            var shader = new Shader { vertex = true, glsl = glsl };
            shader.cbuffers.Add(vsBuffer);
            shader.attributes.Add(("vs_v0", Position, 0));
            shader.attributes.Add(("vs_v1", TextureCoordinate, 0));
            shader.attributes.Add(("vs_v2", Color, 0));
            int vs = e.AddShader(shader);
            // The texture parameter index is passed so ps_s0 samples particleTexture. RGB is
            // scaled by the multiplier while alpha keeps the tinted texture alpha.
            int ps = e.PixelShader("    vec4 c = texture2D(ps_s0, vTexCoord.xy) * vColor;\n    gl_FragColor = vec4(c.rgb * ps_uniforms_vec4[0].x, c.a);\n", psBuffer, 1, texture);
            e.techniques.Add(("Particles", vs, ps));
            return e.Build();
        }

        // effects\fixed\shadow: GameModelManager puts it on model mesh parts. Techniques[0] renders the shadow map
        // (depth seen from the light); Techniques[1] would darken the shadowed scene and here draws nothing.
        static byte[] Shadow()
        {
            var e = new Effects();
            int lightWvp = e.Parameter("xLightsWorldViewProjection", Kind.Matrix);
            int wvp = e.Parameter("xWorldViewProjection", Kind.Matrix);
            e.Parameter("xWorld", Kind.Matrix);
            e.Parameter("cameraPosition", Kind.Vector3);
            e.Parameter("lightPosition", Kind.Vector3);
            e.Parameter("orthographicWidth", Kind.Float);
            e.Parameter("pointLightPosition", Kind.Vector3);
            e.Parameter("pointLightColour", Kind.Vector4);
            e.Parameter("pointLightRange", Kind.Float);
            e.Parameter("shadowMap", Kind.Texture2D);

            // The light matrix lands in registers 0-3 and the camera matrix in registers 4-7, 8
            // registers in all.
            int cb = e.ConstantBuffer("vs_uniforms_vec4", lightWvp, wvp);
            // Row "0" transforms by the light's matrix; the scene shader below uses row "4" for
            // the camera's.
            int shadowMapVs = e.VertexShader(cb, 8, "0", "vec4(0.0)", ("vs_v0", Position, 0));
            // Writes window-space depth into RGB with opaque alpha.
            int shadowMapPs = e.PixelShader("    float depth = gl_FragCoord.z;\n    gl_FragColor = vec4(depth, depth, depth, 1.0);\n");
            int sceneVs = e.VertexShader(cb, 8, "4", "vec4(0.0)", ("vs_v0", Position, 0));
            // Every fragment is discarded, so the ShadowedScene technique writes no colour.
            int scenePs = e.PixelShader("    discard;\n");
            e.techniques.Add(("ShadowMap", shadowMapVs, shadowMapPs));
            e.techniques.Add(("ShadowedScene", sceneVs, scenePs));
            return e.Build();
        }

        /// <summary>
        /// For cars, the colour gives each instance its own grey-ish tint from its index. For
        /// example, index 0.5 gives fract values 0.185, 0.305 and 0.415, so RGB is about 0.47, 0.55
        /// and 0.62. Wheels use 32 instances, so their shader declares 128 uniform registers.
        /// </summary>
        public static void WriteAll()
        {
            Xnb.Effect(@"effects\cars", Instanced("car", 8, "carTexture", 1, "vec3(0.35 + 0.65 * fract(vs_v3.x * vec3(0.37, 0.61, 0.83)))"));
            Xnb.Effect(@"effects\wheels", Instanced("wheel", 32, "wheelTexture", 1, "vec3(0.15)"));
            Xnb.Effect(@"effects\steeringwheels", Instanced("steeringWheel", 8, null, 0, "vec3(0.1)"));
            Xnb.Effect(@"effects\powerups", Powerups());
            Xnb.Effect(@"effects\fixed\particles", Particles());
            Xnb.Effect(@"effects\fixed\shadow", Shadow());
        }
    }
}
