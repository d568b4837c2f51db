// Stand-in for the Unity engine: renderers, materials, text meshes, lights, cameras and colliders.
// Nothing is drawn; the values are kept so that scripts and player/ can read them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Renderer : Component
  {
    Material _material;
    public bool enabled = true;
    public Material material { get { return _material ?? (_material = new Material((Shader)null)); } set { _material = value; } }
    public Material sharedMaterial { get { return material; } set { material = value; } }
    /// <summary>
    /// Bounds here are a box at the transform's position sized by its local scale; Unity takes them
    /// from the mesh.
    /// </summary>
    public Bounds bounds { get { return new Bounds { center = transform.position, extents = transform.localScale / 2f }; } }
  }

  public class MeshRenderer : Renderer {}

  public class Shader : Object
  {
    public static Shader Find(string name) { return new Shader { name = name }; }
  }

  public class Material : Object
  {
    readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
    public Shader shader;
    public Texture mainTexture;
    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source)
    {
      shader = source.shader;
      mainTexture = source.mainTexture;
      _colors = new Dictionary<string, Color>(source._colors);
    }
    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public void SetColor(string property, Color c) { _colors[property] = c; }
    public Color GetColor(string property) { Color c; return _colors.TryGetValue(property, out c) ? c : Color.white; }
    /// <summary>
    /// Every property name counts as present here; Unity answers from the material's shader.
    /// </summary>
    public bool HasProperty(string property) { return true; }
  }

  public class TextMesh : Component
  {
    public string text = "";
    public Color color = Color.white;
  }

  public class Light : Behaviour
  {
    public float intensity = 1f;
  }

  public class Camera : Behaviour
  {
    public static Camera main
    {
      get
      {
        var cameras = Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().ToList();
        return cameras.FirstOrDefault(c => c.tag == "MainCamera") ?? cameras.FirstOrDefault();
      }
    }
    /// <summary>
    /// The screen point is ignored: the ray always points along world forward.
    /// </summary>
    public Ray ScreenPointToRay(Vector3 position) { return new Ray { origin = transform.position, direction = Vector3.forward }; }
  }

  public class Collider : Component
  {
    public bool enabled = true;
  }

  public class BoxCollider : Collider
  {
    public Vector3 size = Vector3.one, center;
  }

  public class MeshCollider : Collider {}

  public class Font : Object {}

  public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

  public class GUIStyleState
  {
    public Color textColor;
  }

  public class GUIStyle
  {
    public bool richText;
    public Font font;
    public TextAnchor alignment;
    public GUIStyleState normal = new GUIStyleState();
  }

  public class GUISkin : Object {}

  public static class RenderSettings
  {
    public static Color ambientLight;
  }
}
