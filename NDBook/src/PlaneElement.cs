/*
 * Renders a flat rectangle in the XY plane, centred on its object, and keeps its mesh, box
 * collider and material in step with the inspector fields, in the editor as well as in play mode.
 * Each Update first picks and fills a material according to how many textures are set. Then, only
 * when size, auto-size mode or the first texture differ from the values last applied, it rebuilds
 * the quad mesh and resizes the collider. The auto-size modes derive one side from the other
 * through Texture0's aspect ratio.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class PlaneElement : MonoBehaviour
{
    public enum AutoSizeMode
    {
        None,
        FitWidth,
        FitHeight,
    }

    public Texture Texture0;
    public Texture Texture1;
    public Color Color0 = Color.white;
    /// <summary>
    /// Chooses between the two single-texture shaders; MultiTexturedBlending makes the same choice
    /// for the two-texture shaders.
    /// </summary>
    public bool AlphaBlending;
    public bool MultiTexturedBlending = true;
    public Vector2 Size = Vector2.one;
    public AutoSizeMode AutoSize;

    private Material m_material_single_texture;
    private Material m_material_single_texture_alpha_blend;
    private Material m_material_multi_texture;
    private Material m_material_multi_texture_blend;
    private Material m_material_color;

    /// <summary>
    /// Copies of Size, AutoSize and Texture0 as last applied to the mesh; IsChanged compares
    /// against them and then refreshes them. Because they start at zero, None and null, the first
    /// Update rebuilds the mesh unless Size is also zero, AutoSize None and Texture0 null.
    /// </summary>
    private Vector2 m_size = Vector2.zero;
    private Texture m_tex0;
    private AutoSizeMode m_auto_size_mode;
    private Mesh m_mesh;
    private bool m_is_debug_mode = false;

    /// <summary>
    /// This has a side effect: when something differs it stores the new values, so a second call in
    /// a row returns false. Texture1 and Color0 are not checked, because SetupMaterial reapplies
    /// them every Update.
    /// </summary>
    protected virtual bool IsChanged()
    {
        bool is_changed =   m_size != Size ||
                            m_auto_size_mode != AutoSize ||
                            m_tex0 != Texture0;

        if (is_changed)
        {
            m_tex0 = Texture0;
            m_auto_size_mode = AutoSize;
            m_size = Size;
        }

        return is_changed;
    }

    public void ForceUpdate()
    {
        Update();
    }

    public Vector2 RealSize
    {
        get
        {
            // Reads the cached values rather than the public fields, so it reflects what IsChanged
            // last applied. Example with FitWidth, Size (1, 1) and a 256×512 texture: width
            // becomes 1 × 256/512 = 0.5, and height stays 1.
            Vector2 size = m_size;
            if (Texture0 != null)
            {
                switch(m_auto_size_mode)
                {
                    case AutoSizeMode.FitWidth:
                        size.x = size.y * ((float)Texture0.width / Texture0.height);
                        break;
                    
                    case AutoSizeMode.FitHeight:
                        size.y = size.x * ((float)Texture0.height / Texture0.width);
                        break;
                }
            }

            return size;
        }
    }

    private void Update()
    {
        // The material is refreshed before the change check on every call, so texture and colour
        // edits take effect without a mesh rebuild.
        SetupMaterial();

        if (IsChanged())
        {
            var size = RealSize;
            MeshFilter mesh_filter = Inv.NotNull(GetComponent<MeshFilter>());
            // Releases the mesh made for the previous size, at once, as edit mode allows no Destroy.
            if (m_mesh != null)
            {
                DestroyImmediate(m_mesh);
            }
            m_mesh = CreatePlaneMesh(size.x, size.y);
            mesh_filter.mesh = m_mesh;

            var box_collider = (collider as BoxCollider);
            box_collider.size = new Vector3(size.x, size.y, 0.1f);
        }
    }

    private void SetupMaterial()
    {
        if (m_is_debug_mode)
        {
            Logs.Log("Setup material for [{0}]", gameObject.name);
        }

        bool is_multipl_textured     = Texture0 != null && Texture1 != null;
        bool is_non_textured         = Texture0 == null && Texture1 == null;

        // Both textures select the multi-texture material, neither selects the colour-only one,
        // and exactly one selects a single-texture material.
        Material material = is_multipl_textured ? MTMaterial : (is_non_textured ? ColorMaterial : STMaterial);
        material.SetColor("_Color", Color0);

        if (is_multipl_textured)
        {
            if (m_is_debug_mode)
            {
                Logs.Log("Is multi textured");
            }

            material.SetTexture("_Tex0", Texture0);
            material.SetTexture("_Tex1", Texture1);
        }
        else if (!is_non_textured)
        {
            if (m_is_debug_mode)
            {
                Logs.Log("Is single textured");
            }

            // Whichever single texture is set is bound to _Tex0, so a lone Texture1 draws the same
            // way as a lone Texture0.
            Texture current_texture = Texture0 == null ? Texture1 : Texture0;
            material.SetTexture("_Tex0", current_texture);
        }

        renderer.sharedMaterial = material;
    }

    public static Vector3[] PlaneVertices(float width, float height)
    {
        float half_width     = width  / 2f;
        float half_height    = height / 2f;

        // Corners run bottom-left, top-left, top-right, bottom-right around the origin; width 2
        // and height 1 give (-1,-0.5), (-1,0.5), (1,0.5), (1,-0.5).
        Vector3[] vertices = 
        {
            new Vector3(-half_width, -half_height, 0 ),
            new Vector3(-half_width, half_height, 0 ),
            new Vector3(half_width, half_height, 0 ),
            new Vector3(half_width, -half_height, 0 ),
        };

        return vertices;
    }

    protected virtual Mesh CreatePlaneMesh(float width, float height)
    {
        // The uv list follows the same corner order, so the texture spans the quad once. Triangles
        // 0-1-2 and 2-3-0 wind clockwise as seen from negative z, which is the side Unity treats
        // as the front.
        return new Mesh
        {
            vertices = PlaneVertices(width, height),
            uv = new[]
            {
                new Vector2(0,0),
                new Vector2(0,1),
                new Vector2(1,1),
                new Vector2(1,0),
            },

            triangles = new[] { 0, 1, 2, 2, 3, 0 },
        };
    }

    private Material MTMaterial
    {
        get
        {
            Material new_mat = null;
            if (MultiTexturedBlending)
            {
                if (m_material_multi_texture_blend == null)
                {
                    m_material_multi_texture_blend = new Material(Shader.Find("PlaneElement/MultiTextureBlend"));
                }

                new_mat = m_material_multi_texture_blend;
            }
            else
            {
                if (m_material_multi_texture == null)
                {
                    m_material_multi_texture = new Material(Shader.Find("PlaneElement/MultiTexture"));
                }

                new_mat = m_material_multi_texture;
            }

            return new_mat;
        }
    }

    private Material STMaterial
    {
        get
        {
            Material new_mat = null;
            if (AlphaBlending)
            {
                if (m_material_single_texture_alpha_blend == null)
                {
                    m_material_single_texture_alpha_blend = new Material(Shader.Find("PlaneElement/SingleTexture_AlphaBlend"));
                }

                new_mat = m_material_single_texture_alpha_blend;
            }
            else
            {
                if (m_material_single_texture == null)
                {
                    m_material_single_texture = new Material(Shader.Find("PlaneElement/SingleTexture"));
                }

                new_mat = m_material_single_texture;
            }

            return new_mat;
        }
    }

    private Material ColorMaterial
    {
        get
        {
            if (m_material_color == null)
            {
                m_material_color = new Material(Shader.Find("PlaneElement/Colored"));
            }

            return m_material_color;
        }
    }

    public bool DebugMode { set { m_is_debug_mode = value; } }
}
