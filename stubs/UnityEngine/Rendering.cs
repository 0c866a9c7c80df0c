// Stand-in for Unity: renderers, mesh filters, colliders, lights, cameras, materials, shaders and the
// render settings. The renderer draws nothing; Renderer.bounds is real (the mesh bounds in world space).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set => mats = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
        // World-space box around the mesh bounds, whether or not the renderer is enabled.
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = mesh.bounds; Matrix4x4 m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return b;
            }
        }
    }
    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class TerrainCollider : Collider { }

    public enum LightType { Directional, Point }
    public enum LightShadows { None, Soft }
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public class Camera : Behaviour
    {
        public static Camera main
            => (Camera)Engine.Find(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).gameObject.tag == "MainCamera");
        public float fieldOfView { get; set; } = 60f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Draws nothing and leaves targetTexture as it was, where Unity renders the camera's view
        /// into it.
        /// </summary>
        public void Render() { }
        // As Unity: the settings, and the transform's position and rotation.
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; farClipPlane = other.farClipPlane;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; allowHDR = other.allowHDR;
            targetTexture = other.targetTexture;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
    }

    public class Shader : Object
    {
        // Unity's built-in shaders that the game names, with the properties it asks about.
        static readonly Dictionary<string, string[]> builtIn = new Dictionary<string, string[]>
        {
            ["Standard"] = new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic" },
            ["Universal Render Pipeline/Lit"] = new[] { "_BaseColor", "_BaseMap", "_Smoothness", "_Metallic" },
            ["Universal Render Pipeline/Particles/Unlit"] = new[] { "_BaseColor", "_BaseMap" },
            ["Unlit/Color"] = new[] { "_Color" },
            ["UI/Default"] = new[] { "_Color", "_MainTex" },
            ["Skybox/Procedural"] = new[] { "_SunSize", "_AtmosphereThickness", "_SkyTint", "_GroundColor", "_Exposure" },
        };
        static Dictionary<string, Shader> found;
        internal string[] properties = new string[0];
        internal static void Reset() => found = null;

        // The built-in ones, and the project's *.shader files beside the game's assemblies (by their declared name).
        public static Shader Find(string name)
        {
            if (found == null)
            {
                found = builtIn.ToDictionary(kv => kv.Key, kv => new Shader { name = kv.Key, properties = kv.Value });
                var dirs = new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Shader).Assembly.Location) }
                    .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Assembly-CSharp").Select(a => Path.GetDirectoryName(a.Location)));
                foreach (var d in dirs.Where(d => Directory.Exists(Path.Combine(d, "Shaders"))).Distinct())
                    foreach (var f in Directory.GetFiles(Path.Combine(d, "Shaders"), "*.shader"))
                    {
                        var m = Regex.Match(File.ReadAllText(f), "Shader\\s+\"([^\"]+)\"");
                        if (m.Success && !found.ContainsKey(m.Groups[1].Value)) found[m.Groups[1].Value] = new Shader { name = m.Groups[1].Value };
                    }
            }
            return found.TryGetValue(name, out var s) ? s : null;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Color color { get => props.TryGetValue("_Color", out var c) ? (Color)c : Color.white; set => SetColor("_Color", value); }
        public Texture mainTexture { get => props.TryGetValue("_MainTex", out var t) ? (Texture)t : null; set => props["_MainTex"] = value; }
        /// <summary>
        /// Here a value stored by SetFloat, SetColor, color or mainTexture makes the name count,
        /// and shaders read from .shader files carry no property list; Unity asks the shader alone.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n) || shader != null && shader.properties.Contains(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetColor(string n, Color c) => props[n] = c;
        /// <summary>
        /// Does nothing and always reports success; Unity activates the pass for drawing and can
        /// return false.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public enum FogMode { Linear = 1, ExponentialSquared = 3 }
    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color fogColor { get; set; }
        public static Material skybox { get; set; }
        internal static void Reset()
        {
            sun = null; fog = false; fogMode = FogMode.ExponentialSquared; fogStartDistance = 0f; fogEndDistance = 300f;
            fogColor = new Color(0.5f, 0.5f, 0.5f); skybox = null;
            GraphicsSettings.currentRenderPipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
        }
    }

    /// <summary>
    /// The file is written at once and is opaque black, since RGB24 pixels start black; Unity
    /// captures the rendered frame and saves it at the end of the frame.
    /// </summary>
    public static class ScreenCapture
    {
        // A blank screen-sized picture, written as a real PNG.
        public static void CaptureScreenshot(string filename)
            => File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false).EncodeToPNG());
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public sealed class TerrainData : Object
    {
        float[,] h = new float[33, 33];
        /// <summary>
        /// Here any value is taken as given and all heights go back to zero; Unity rounds the
        /// resolution to a power of two plus one.
        /// </summary>
        public int heightmapResolution { get => h.GetLength(0); set => h = new float[value, value]; }
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        // heights[y, x], 0..1 of size.y, as Unity.
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
                for (int x = 0; x < heights.GetLength(1); x++) h[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
        }
        // Height in metres at (u, v) in 0..1 across the terrain, bilinear between samples.
        internal float Sample(float u, float v)
        {
            int n = heightmapResolution - 1;
            float fx = Mathf.Clamp01(u) * n, fz = Mathf.Clamp01(v) * n;
            int x0 = Math.Min((int)fx, n - 1), z0 = Math.Min((int)fz, n - 1);
            float tx = fx - x0, tz = fz - z0;
            float a = Mathf.Lerp(h[z0, x0], h[z0, x0 + 1], tx), b = Mathf.Lerp(h[z0 + 1, x0], h[z0 + 1, x0 + 1], tx);
            return Mathf.Lerp(a, b, tz) * size.y;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public bool drawHeightmap { get; set; } = true;
        public bool drawTreesAndFoliage { get; set; } = true;
        // The height at a world position, relative to the terrain's own position, as Unity.
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 p = worldPosition - transform.position, s = terrainData.size;
            return terrainData.Sample(p.x / s.x, p.z / s.z);
        }
        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            var g = new GameObject("Terrain");
            g.AddComponent<Terrain>().terrainData = assignTerrain;
            g.AddComponent<TerrainCollider>();
            return g;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public class RenderPipelineAsset : ScriptableObject { }
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline { get; internal set; }
    }

    public abstract class RenderPipeline
    {
        public class StandardRequest { public RenderTexture destination; }
        public static bool SupportsRenderRequest<T>(Camera camera, T data) => GraphicsSettings.currentRenderPipeline != null && data is StandardRequest;
        /// <summary>
        /// Renders nothing into the request's destination, which Unity's pipeline would fill;
        /// SupportsRenderRequest above only needs a pipeline asset and a StandardRequest.
        /// </summary>
        public static void SubmitRenderRequest<T>(Camera camera, T data) { }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal { get; set; } = true;
        public VolumeProfile sharedProfile { get; set; }
    }
    public class VolumeProfile : ScriptableObject
    {
        /// <summary>
        /// Returns a fresh component that the profile does not keep, and ignores overrides; Unity
        /// adds the component to the profile's list.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent => CreateInstance<T>();
    }
    public class VolumeComponent : ScriptableObject { public bool active = true; }
    /// <summary>
    /// Discards the value; Unity stores it and marks the parameter as overridden.
    /// </summary>
    public class VolumeParameter<T> { public void Override(T x) { } }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float shadowDistance { get; set; } = 50f;
        public int shadowCascadeCount { get; set; } = 4;
    }
    public static class UniversalRenderPipeline
    {
        public static UniversalRenderPipelineAsset asset => GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
    }
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing { get; set; }
        public bool stopNaN { get; set; }
    }
    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
            => camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public enum TonemappingMode { ACES }
    public class Bloom : VolumeComponent { public VolumeParameter<float> intensity = new(), threshold = new(), clamp = new(); }
    public class Tonemapping : VolumeComponent { public VolumeParameter<TonemappingMode> mode = new(); }
    public class ColorAdjustments : VolumeComponent { public VolumeParameter<float> contrast = new(), postExposure = new(), saturation = new(); }
    public class Vignette : VolumeComponent { public VolumeParameter<float> intensity = new(), smoothness = new(); }
}

namespace UnityEngine.Rendering.LookDev { public interface IDataProvider { } }
namespace UnityEngine.UI { public class CanvasScaler : MonoBehaviour { } }
namespace UnityEngine.Networking { public class UnityWebRequest { } }
namespace UnityEngine.UIElements
{
    public enum PanelScaleMode { }
    public class PanelSettings : ScriptableObject { }
}
