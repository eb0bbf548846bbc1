// Stand-in for Unity's renderer (Unity does not run here): cameras, materials, meshes, particles and trails
// keep the values set on them and draw nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Camera : Component
{
    public float fieldOfView = 60, orthographicSize = 5;
    public static Camera main => Engine.Active<Camera>().FirstOrDefault();
}

public class Material : Object
{
    internal Renderer owner;
    Dictionary<string, float> floats = new Dictionary<string, float>();
    public Color color = new Color(1, 1, 1);
    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.GetValueOrDefault(name);

    internal Material Copy(Renderer renderer)
    {
        var m = (Material)MemberwiseClone();
        m.floats = new Dictionary<string, float>(floats);
        m.owner = renderer;
        return m;
    }
}

public class Renderer : Component
{
    Material shared;
    // as in Unity, the material is the renderer's own: a clone's renderer gets a copy of it
    public Material material => shared?.owner == this ? shared : shared = (shared ?? new Material()).Copy(this);
}

public class MeshRenderer : Renderer { }

public class TrailRenderer : Renderer
{
    public float startWidth;
}

public class ParticleSystem : Component
{
    public float emissionRate;
}

public class MeshFilter : Component
{
    public Mesh mesh;
}

public class Mesh : Object
{
    public Vector3[] vertices;
    public int[] triangles;
    public void RecalculateNormals() { } // nothing is drawn
}
