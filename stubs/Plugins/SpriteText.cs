// Replacement of the GUI/sprite plug-in's SpriteText, written from its callers: it keeps its text and
// colour, and its mesh (so its renderer's bounds) follows the text, anchored at its upper centre. Colour
// tags of the form [#RRGGBBAA] are markup and take no room.
using System.Text.RegularExpressions;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
    public float characterSize = 20f;
    [SerializeField] string m_text = string.Empty;
    [SerializeField] Color m_color = Color.white;

    public string Text
    {
        get { return m_text; }
        set
        {
            m_text = value ?? string.Empty;
            RebuildMesh();
        }
    }

    public Color Color
    {
        get { return m_color; }
        set { m_color = value; }
    }

    void RebuildMesh()
    {
        string[] lines = Regex.Replace(m_text, @"\[#[0-9A-Fa-f]{8}\]", string.Empty).Split('\n');
        int longest = 0;
        foreach (string line in lines) longest = Mathf.Max(longest, line.TrimEnd('\r').Length);
        float w = longest * characterSize * 0.5f;
        float h = m_text.Length == 0 ? 0f : lines.Length * characterSize;

        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] { new Vector3(-w / 2f, 0f, 0f), new Vector3(w / 2f, 0f, 0f), new Vector3(-w / 2f, -h, 0f), new Vector3(w / 2f, -h, 0f) };
        mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
        GetComponent<MeshFilter>().sharedMesh = mesh;
    }
}
