/*
 * Turns a flat mesh into a page that curls around a cylinder as the user drags a finger. Awake
 * scales the mesh to the serialized size, then maps its UVs into the texUV rectangle of the
 * texture. Only after that does it copy the vertices into vBase, the rest shape that every
 * deformation starts from, so this order matters. On each slide, onSlideAction turns the touch x
 * into a roll position, and deformation bends the vertices to the right of it around a cylinder of
 * radius cylR. Vertices past half a turn fold back flat behind, and meshSize holds the rest bounds
 * used to weight each vertex.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(MeshFilter))]
public class MeshRoller : TouchObject 
{
    
    private MeshFilter meshFilter;
    private Mesh mesh;
    private Vector3[] vBase;
    
    /// <summary>
    /// Holds the x/y bounds of the rest mesh; deformation reads its xMin and width to weight each
    /// vertex.
    /// </summary>
    private Rect meshSize;
    
    [SerializeField]
    private Vector2 size = Vector2.one;

    [SerializeField]
    private Rect texUV = new Rect(0, 0, 1, 1);


    public Vector2 Size
    {
        get { return size; }
        set
        {
            size = value;
        }
    }
    public Rect TexUV
    {
        get { return texUV; }
        set{ texUV = value; }
    }

    /// <summary>
    /// Hold the last touch x and the cylinder radius; because cylX starts at 400, a first touch at
    /// exactly x 400 changes nothing.
    /// </summary>
    private float cylX = 400;
    private float cylR = 100;
	// Use this for initialization
	void Awake () 
    {
        print("MeshRoller");
        meshFilter = GetComponent<MeshFilter>();
        mesh = meshFilter.mesh;

        resizeMesh(size);
        remapUV(texUV);
        // vBase is taken after the resize and the UV remap, so the rest shape is the scaled mesh.
        createVBase();

        meshSize = getMeshSize(mesh);
	}
    private void createVBase()
    {
        // Snapshots the current vertices as the rest shape, which deformation reads and updateMesh
        // restores.
        vBase = new Vector3[mesh.vertices.Length];
        for (int n = 0; n < mesh.vertices.Length; n ++)
        {
            vBase[n] = new Vector3(mesh.vertices[n].x , mesh.vertices[n].y, mesh.vertices[n].z);
        }
    }

    protected override void onSlideAction()
    {
        Vector2 touchXY = getTouchPoint();
        // The deformation is recomputed only when the touch x changes.
        if(touchXY.x != cylX )
        {
            cylX = touchXY.x;
            // The roll point is pushed away from the screen centre by up to 2*cylR: with
            // Screen.width 1000 and cylR 100, a touch at 250 gives 250 - 400*250/1000 = 150, and a
            // touch at 750 gives 850.
            float rollX = cylX - cylR*4 * (Screen.width / 2 - cylX) / Screen.width ;
            deformation(rollX , cylR);
        }
    }
    private void remapUV(Rect uv)
    {

        //テクスチャサイズを取得
        Vector2 texSize = new Vector2(renderer.material.mainTexture.width, renderer.material.mainTexture.height);


        //メッシュサイズを取得
        Rect baseMesh = getMeshSize(mesh);

        
        //変換率を計算
        float v = 1.0f / texSize.x;
        float h = 1.0f / texSize.y;
        float u = uv.width / baseMesh.width;
        float w = uv.height / baseMesh.height;
        //配列作成
        Vector3[] verList = mesh.vertices;
        Vector2[] uvList = mesh.uv;
        //計算
        for (int k = 0; k < verList.Length; k++)
        {
            // Each vertex's offset from the mesh's lower-left corner is scaled into the uv
            // rectangle, which is in texel units, then divided by the texture size. A 512-wide
            // texture with uv x 0 and width 256 on a mesh 2 wide puts the right edge at (0 +
            // 2*128)/512 = 0.5.
            Vector2 ret = Vector2.zero;
            //X
            ret.x = (uv.xMin + (verList[k].x - baseMesh.xMin) * u) * v;
            ret.y = (uv.yMin + (verList[k].y - baseMesh.yMin) * w) * h;
            //変化したUVを記録（配列へ代入）
            uvList[k] = ret;
        }
        //変化したメッシュに反映！
        mesh.uv = uvList;
    }


    /// <summary>
    /// Returns the bounding rectangle of a UV list, starting from the first entry; an empty array
    /// throws.
    /// </summary>
    private Rect getUVRect(Vector2[] listUV)
    {
        Rect retUV = new Rect(listUV[0].x, listUV[0].y, 0, 0);
        for (int k = 0; k < listUV.Length; k++)
        {
            Vector2 v = listUV[k];
            retUV.xMin = Mathf.Min(retUV.xMin, v.x);//Ｘのminを保存
            retUV.yMin = Mathf.Min(retUV.yMin, v.y);//Ｙのminを保存
            retUV.xMax = Mathf.Max(retUV.xMax, v.x);//Ｘのmaxを保存
            retUV.yMax = Mathf.Max(retUV.yMax, v.y);//Ｙのmaxを保存
        }
        return retUV;
    }


    /// <summary>
    /// Rescales the flat mesh and takes the result as the new rest shape and bounds, as Awake does;
    /// the UVs are kept, as scaling leaves them right.
    /// </summary>
    public void updateMesh()
    {
        print("updateMesh: " + size.ToString());
        // Resetting to the rest shape first means the new size scales the flat mesh, not a rolled
        // one.
        mesh.vertices = vBase;
        resizeMesh(size);
        createVBase();
        meshSize = getMeshSize(mesh);

    }

    //メッシュの再構築
    private void rebuildMesh(Vector3[] vertices) 
    {
        //現在のメッシュを保存し
        Vector2[] mesh_uv = meshFilter.sharedMesh.uv;
        // The UVs and triangles are read before Clear empties the mesh, then put back on a new
        // mesh built with the given vertices.
        int[] mesh_triangles = meshFilter.sharedMesh.triangles;
        //現在のメッシュを消去
        meshFilter.sharedMesh.Clear();
        //メッシュを統合して再構築
        meshFilter.sharedMesh = new Mesh
        {
            vertices = vertices,
            uv = mesh_uv,
            triangles = mesh_triangles
        };
    }
    private void resizeMesh(Vector2 size)
    {
        //メッシュサイズを取得
        meshSize = getMeshSize(mesh);
        
        //リサイズ倍率を計算
        float resizeX = (size.x) / (meshSize.width);
        // Each factor is target size over current size: a 10 by 10 mesh with size (2, 3) is scaled
        // by 0.2 and 0.3, and z is left as is. A mesh with zero width or height gives an infinite
        // factor.
        float resizeY = (size.y) / (meshSize.height);
        
        //配列作成
        Vector3[] verList = mesh.vertices;
        
        //デバッグ文章
        print(meshSize.ToString() + "->" + size.ToString());
        //計算
        for (int k = 0; k < verList.Length;k++)
        {
            verList[k].x *= resizeX;
            verList[k].y *= resizeY;
        }
        
        //変更を反映
        mesh.vertices = verList;
        
        //デバッグメッセージ
        print(mesh.vertices.ToString());
    }


    private Rect getMeshSize(Mesh mesh)
    {
        Vector3[] v = mesh.vertices;
        // Starts from the first vertex, so a mesh with no vertices throws; only the x and y bounds
        // are measured.
        float minX = v[0].x;
        float minY = v[0].y;
        float maxX = minX;
        float maxY = minY;
        for (int n = 1; n < v.Length; ++n) 
        {
            Vector3 v1 = v[n];
            minX = Mathf.Min(minX, v1.x);
            minY = Mathf.Min(minY, v1.y);
            maxX = Mathf.Max(maxX, v1.x);
            maxY = Mathf.Max(maxY, v1.y);
        }
        return new Rect(minX, minY, maxX-minX, maxY-minY);
    }




    private void deformation(float cX, float cR)
    {
        //X座標
        Vector3[] newPos = new Vector3[vBase.Length];
        //変化率
        for(int n = 0; n < vBase.Length; n++)
        {
            float weight = 1.0f;
            
            //原点
            Vector3 oP = vBase[n];
            
            Vector3 pos = new Vector3(oP.x, oP.y, oP.z);
            
            //x座標→weight
            if (oP.x > cX)
            {
                // Vertices left of the roll point keep weight 1 with an unchanged position.
                // Vertices to its right are blended between rest and bent position by how far they
                // lie across the rest mesh, from 0 at its left edge to 1 at its right.
                weight = (oP.x - meshSize.xMin) / meshSize.width;
                
                // Past half a turn, an arc of PI*cR, the vertex lies flat 2*cR behind the page and
                // runs back to the left: with cX 0, cR 100 and x 400 the arc is about 86, so x
                // becomes about -86.
                if (oP.x > cX + Mathf.PI * cR)
                {
                    float arc = oP.x - cX - Mathf.PI * cR;
                    pos.x = cX - arc;
                    pos.z = oP.z - cR * 2;
                }
                else
                {
                    float arc = oP.x - cX;
                    // On the cylinder the arc length becomes an angle: x follows the sine and z
                    // sinks by cR(1 - cos), so at a quarter turn the vertex is cR to the right and
                    // cR down.
                    float angle = arc / cR;
                    float sin = cR * Mathf.Sin(angle);
                    float cos = cR * (1 - Mathf.Cos(angle));
                    pos.x = cX + sin;
                    pos.z -= cos;
                }
            }
            //制限値で計算して補間
            pos = pos * weight + oP * (1 - weight);

            newPos[n] = pos;
        }
        //メッシュを再構築
        mesh.vertices = newPos;
        
    }
    
	
}
