// Stand-in for Unity's renderer components, MeshFilter, TextMesh, LOD and Light (not the engine): plain holders of what is set on them.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool enabledValue = true;
        [SerializeField] private Material sharedMaterialValue;
        // Set at run time only, so a clone starts without one.
        [NonSerialized] private MaterialPropertyBlock propertyBlock;
        // The copy made for this renderer by the first read of material.
        [NonSerialized] private Material instancedMaterial;

        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public Material sharedMaterial { get => sharedMaterialValue; set => sharedMaterialValue = value; }

        /// <summary>This renderer's own copy of the shared material, made on first read as Unity does.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterialValue is null || ReferenceEquals(sharedMaterialValue, instancedMaterial)) return sharedMaterialValue;
                instancedMaterial = new Material(sharedMaterialValue) { name = sharedMaterialValue.name + " (Instance)" };
                sharedMaterialValue = instancedMaterial;
                return instancedMaterial;
            }
            set => sharedMaterialValue = instancedMaterial = value;
        }

        /// <summary>World-space bounds; a renderer with no mesh is a point at its position.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = new MaterialPropertyBlock();
            if (properties != null) propertyBlock.values = new Dictionary<int, object>(properties.values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest) =>
            dest.values = propertyBlock is null ? new Dictionary<int, object>() : new Dictionary<int, object>(propertyBlock.values);
    }

    public class MeshRenderer : Renderer
    {
        /// <summary>The MeshFilter's mesh bounds carried into world space.</summary>
        public override Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh is null) return base.bounds;
                Bounds local = mesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1);
                    world.Encapsulate(transform.TransformPoint(local.min + Vector3.Scale(local.size, corner)));
                }
                return world;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum LineAlignment { View = 0, TransformZ = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public float startWidth = 1f;
        public float endWidth = 1f;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public LineAlignment alignment = LineAlignment.View;
        public LineTextureMode textureMode = LineTextureMode.Stretch;
        public bool useWorldSpace = true;
        public bool loop;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];

        /// <summary>Sets the first positionCount points; positionCount itself stays.</summary>
        public void SetPositions(Vector3[] positions) =>
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, this.positions.Length);
            Array.Copy(this.positions, positions, n);
            return n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        // The copy made for this filter by the first read of mesh.
        [NonSerialized] private Mesh ownMesh;

        /// <summary>This filter's own copy of the shared mesh (a new empty one if none), made on first read as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (!(ownMesh is null) && ReferenceEquals(ownMesh, sharedMesh)) return ownMesh;
                ownMesh = sharedMesh is null ? new Mesh() : new Mesh(sharedMesh) { name = sharedMesh.name + " Instance" };
                sharedMesh = ownMesh;
                return ownMesh;
            }
            set => sharedMesh = ownMesh = value;
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public int fontSize;
        public Color color = Color.white;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        [SerializeField] private LOD[] lods = Array.Empty<LOD>();

        public bool enabled = true;
        public Vector3 localReferencePoint;
        public float size = 1f;

        public int lodCount => lods.Length;
        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] scenes) => lods = (LOD[])scenes.Clone();

        /// <summary>Centres the group on its renderers' world bounds; size is their largest side.</summary>
        public void RecalculateBounds()
        {
            bool any = false;
            var all = new Bounds();
            foreach (LOD lod in lods)
            {
                foreach (Renderer r in lod.renderers ?? Array.Empty<Renderer>())
                {
                    if (r is null) continue;
                    if (any) all.Encapsulate(r.bounds);
                    else all = r.bounds;
                    any = true;
                }
            }
            if (!any) return;
            localReferencePoint = transform.InverseTransformPoint(all.center);
            size = Mathf.Max(all.size.x, Mathf.Max(all.size.y, all.size.z));
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    /// <summary>Terrain detail layers held as plain arrays, one square grid of counts a layer.</summary>
    public class TerrainData : Object
    {
        private readonly Dictionary<int, int[,]> detailLayers = new Dictionary<int, int[,]>();

        public int detailResolution { get; private set; }

        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            this.detailResolution = detailResolution;
            detailLayers.Clear();
        }

        /// <summary>Indexed [x, y] from (xBase, yBase); cells outside the resolution read 0.</summary>
        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            int[,] result = new int[width, height];
            if (!detailLayers.TryGetValue(layer, out int[,] stored)) return result;
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    int sx = xBase + x, sy = yBase + y;
                    if (sx < detailResolution && sy < detailResolution) result[x, y] = stored[sx, sy];
                }
            return result;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            if (!detailLayers.TryGetValue(layer, out int[,] stored))
            {
                stored = new int[detailResolution, detailResolution];
                detailLayers[layer] = stored;
            }
            for (int x = 0; x < details.GetLength(0); x++)
                for (int y = 0; y < details.GetLength(1); y++)
                {
                    int sx = xBase + x, sy = yBase + y;
                    if (sx < detailResolution && sy < detailResolution) stored[sx, sy] = details[x, y];
                }
        }
    }

    /// <summary>A terrain component: holds its data and the drawing settings set on it.</summary>
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public bool drawTreesAndFoliage = true;
        public float heightmapPixelError = 5f;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }
}
