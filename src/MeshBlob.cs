/*
 * Reads mesh and texture assets from an assets folder beside the running assembly. LoadMesh parses
 * a binary blob in fixed order: a four-character tag, a vertex count, an index count, then
 * positions, normals, UVs and triangle indices. It builds a Mesh from them. LoadTexture fills an
 * RGBA32 texture from a PNG through ImageConversion.LoadImage, which it finds by reflection. Both
 * log a warning and return null when the file is missing or rejected.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// Loads meshes from CTM1 blobs and textures from PNG files in the assets
    /// folder next to the DLL.
    /// </summary>
    internal static class MeshBlob
    {
        private static string AssetDir
        {
            get
            {
                // A null directory falls back to the empty string, which turns the result into the
                // relative path assets.
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
                return Path.Combine(dir, "assets");
            }
        }

        internal static Mesh LoadMesh(string fileName)
        {
            string path = Path.Combine(AssetDir, fileName);
            if (!File.Exists(path)) { Plugin.Log.LogWarning($"missing {path}"); return null; }

            // BinaryReader reads little-endian values. A blob with 3 vertices and 3 indices is 12
            // header bytes plus 36 + 36 + 24 + 12 data bytes, 120 in all. A blob shorter than its
            // counts claim throws out of this method instead of returning null.
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(r.ReadChars(4)) != "CTM1") { Plugin.Log.LogWarning($"{fileName} is not a CTM1 blob"); return null; }
                int vertexCount = r.ReadInt32();
                int indexCount = r.ReadInt32();
                var vertices = new Vector3[vertexCount];
                for (int i = 0; i < vertexCount; i++) vertices[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                var normals = new Vector3[vertexCount];
                for (int i = 0; i < vertexCount; i++) normals[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                var uvs = new Vector2[vertexCount];
                for (int i = 0; i < vertexCount; i++) uvs[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
                var triangles = new int[indexCount];
                for (int i = 0; i < indexCount; i++) triangles[i] = r.ReadInt32();

                var mesh = new Mesh
                {
                    name = Path.GetFileNameWithoutExtension(fileName),
                    vertices = vertices,
                    normals = normals,
                    uv = uvs,
                    triangles = triangles,
                };
                // Tangents are derived from the normals and UVs, so this must follow their
                // assignment. Bounds come from the final vertices.
                mesh.RecalculateTangents();
                mesh.RecalculateBounds();
                return mesh;
            }
        }

        /// <summary>
        /// Decodes a PNG with UnityEngine.ImageConversion via reflection.
        /// </summary>
        internal static Texture2D LoadTexture(string fileName, bool linear)
        {
            // linear must be chosen up front: creating the texture as sRGB and
            // relabelling it reinterprets the same bytes in the wrong colour space.
            string path = Path.Combine(AssetDir, fileName);
            if (!File.Exists(path)) { Plugin.Log.LogWarning($"missing {path}"); return null; }

            // The 2x2 size is a placeholder: LoadImage resizes the texture to the PNG's own
            // dimensions.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain: true, linear) { name = Path.GetFileNameWithoutExtension(fileName), wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear };
            if (LoadImageViaReflection(tex, File.ReadAllBytes(path)))
                return tex;
            Plugin.Log.LogWarning($"ImageConversion.LoadImage failed for {path}");
            return null;
        }

        private static bool LoadImageViaReflection(Texture2D tex, byte[] data)
        {
            var imageConversionType = HarmonyLib.AccessTools.TypeByName("UnityEngine.ImageConversion");
            if (imageConversionType == null) return false;
            MethodInfo method = null;
            foreach (var m in imageConversionType.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "LoadImage") continue;
                var ps = m.GetParameters();
                // Only an overload with three parameters and a byte array second is taken. If none
                // matches, method stays null and the load reports failure.
                if (ps.Length == 3 && ps[1].ParameterType == typeof(byte[])) { method = m; break; }
            }
            if (method == null) return false;
            // The false argument keeps the pixels readable from script. A null or non-bool result
            // counts as failure.
            return method.Invoke(null, new object[] { tex, data, false }) is bool b && b;
        }
    }
}
