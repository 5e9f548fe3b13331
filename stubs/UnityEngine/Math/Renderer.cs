// Stand-in for the Unity engine: Renderer and its kinds, and MeshFilter; nothing is drawn, they keep their values.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        MaterialPropertyBlock m_propertyBlock = new MaterialPropertyBlock();

        public Renderer()
        {
            enabled = true;
        }

        public bool enabled { get; set; }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set
            {
                if (m_materials.Length == 0)
                {
                    m_materials = new Material[1];
                }
                m_materials[0] = value;
            }
        }

        // Reading material gives this renderer its own copy of the shared material (made once), as in the engine.
        public Material material
        {
            get
            {
                if (m_materials.Length == 0 || m_materials[0] == null)
                {
                    return null;
                }
                m_materials[0] = OwnInstance(m_materials[0]);
                return m_materials[0];
            }
            set
            {
                sharedMaterial = value;
                if (value != null && value.m_instanceOwner == null)
                {
                    value.m_instanceOwner = this;
                }
            }
        }

        Material OwnInstance(Material shared)
        {
            if (ReferenceEquals(shared.m_instanceOwner, this))
            {
                return shared;
            }
            Material instance = new Material(shared);
            instance.name = shared.name + " (Instance)";
            instance.m_instanceOwner = this;
            return instance;
        }

        // The world box around the mesh's bounds (a unit cube without a mesh), through the transform.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = RenderedMesh;
                Bounds local = mesh != null ? mesh.bounds : new Bounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
                Transform t = transform;
                if (t == null)
                {
                    return local;
                }
                Matrix4x4 toWorld = t.localToWorldMatrix;
                Vector3 center = toWorld.MultiplyPoint3x4(local.center);
                Vector3 extents = local.extents;
                Vector3 worldExtents = new Vector3(
                    Mathf.Abs(toWorld.m00) * extents.x + Mathf.Abs(toWorld.m01) * extents.y + Mathf.Abs(toWorld.m02) * extents.z,
                    Mathf.Abs(toWorld.m10) * extents.x + Mathf.Abs(toWorld.m11) * extents.y + Mathf.Abs(toWorld.m12) * extents.z,
                    Mathf.Abs(toWorld.m20) * extents.x + Mathf.Abs(toWorld.m21) * extents.y + Mathf.Abs(toWorld.m22) * extents.z);
                return new Bounds(center, worldExtents * 2f);
            }
        }

        internal virtual Mesh RenderedMesh
        {
            get
            {
                MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                return filter != null ? filter.sharedMesh : null;
            }
        }

        // A fresh block each time, so that a copy made by Instantiate never shares one with its original.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_propertyBlock = new MaterialPropertyBlock();
            if (properties != null)
            {
                m_propertyBlock.m_properties.CopyFrom(properties.m_properties);
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.m_properties.CopyFrom(m_propertyBlock.m_properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        internal override Mesh RenderedMesh
        {
            get { return sharedMesh; }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // The engine copies a shared mesh on first read; placeholder meshes hold no data, so the same one is kept.
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }
}
