/*
 * Renders each listed page prefab once, saves a scaled screenshot of it as a PNG under
 * Assets/build/index, and records its texture path, prefab path and index in index-resources.xml.
 * Start opens the XML writer and sizes the camera and capture texture. Pages are then handled one
 * at a time: each ProcessPage coroutine instantiates a prefab, captures it, destroys it and starts
 * the next. The XML root element is closed only in OnDestroy, so the file is complete only once
 * this object is destroyed.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

public class NDBIndexResourcesGenerator : MonoBehaviour {
    // Enumerates all page prefabs
    [Serializable]
    public class PageEntry {
        public GameObject Prefab;           // Page prefabm with camera and page
        public string AssetPath;            // Full asset path
    }

    public List<PageEntry> Pages;
    
    private XmlWriter m_xwriter;
    private Texture2D m_texture;
    public float ScaleFactor = 0.25f;

    List<string> m_screen_shots_paths = new List<string>();
    
    //  Index resources folder
    static public string IndexResPath {
        // The folder is created on demand each time this path is read.
        get {
            string index_res_path = "Assets/build/index";
            if( !Directory.Exists( index_res_path ) ) {
                Directory.CreateDirectory( index_res_path );
            }
            return index_res_path;
        }
    }


	// Use this for initialization
	void Start () {
        //  Create an xml file for specifing index page entries
        XmlWriterSettings settings = new XmlWriterSettings() {
            Indent = true,
            Encoding = Encoding.UTF8,
        };
        string xml_full_path = Path.Combine( IndexResPath, "index-resources.xml" );
        m_xwriter = XmlWriter.Create( xml_full_path, settings );
        m_xwriter.WriteStartDocument();
        m_xwriter.WriteStartElement("index_resources");

        //  Update the main camera to match the target aspect ratio and screenshot size
        Camera camera = Camera.main;

        object screenSize;
        EditorConnector.Call("ProjectSettings.GetResolution", null, out screenSize);
        var v = (Vector2)screenSize;
        // Example: a 1024×768 project resolution with ScaleFactor 0.25 gives w = 256 and h =
        // (int)(256 × 0.75) = 192, so screenshots are 256×192.
        float scaleV = v.y / v.x;

        int w = (int)(v.x * ScaleFactor);
        int h = (int)(w * scaleV);

        camera.pixelRect = new Rect(0, 0, w, h );

        // The texture matches the camera's pixel rect, so ReadPixels in SaveScreenToFile copies
        // the whole view into it.
        m_texture = new Texture2D((int)camera.pixelWidth, (int)camera.pixelHeight, TextureFormat.RGB24, false );

        //  Start pending pages processing
        PendingPageProcess( 0 );
    }
	
    void OnDestroy() {
        m_xwriter.WriteEndElement();
        m_xwriter.WriteEndDocument();
        m_xwriter.Close();
    }

    private void PendingPageProcess( int p_index ) {
        // Running past the last page, or getting an empty or null list, ends the chain of
        // coroutines without error.
        if( null == Pages || Pages.Count == 0 || p_index < 0 || p_index > Pages.Count - 1 ) {
            return;
        }

        StartCoroutine( ProcessPage( p_index ) );
    }

    void SaveScreenToFile( string p_filename ) {
        m_texture.ReadPixels( Camera.main.pixelRect, 0, 0 );
        using( var fs = File.Create( p_filename ) ) {
            byte[] pngData = m_texture.EncodeToPNG();
            fs.Write( pngData, 0, pngData.Length );
        }
    }

    IEnumerator ProcessPage( int p_page_index ) {
        yield return new WaitForEndOfFrame();

        var entry = Pages[ p_page_index ];

        var pageInstance = (GameObject)Instantiate( entry.Prefab );

        var pageRoot = pageInstance.GetComponent<NDBPage>().PageRoot;

        // This wait lets the new instance be rendered before the capture, and ReadPixels after
        // WaitForEndOfFrame reads that finished frame.
        yield return new WaitForEndOfFrame();

        // Backslashes become forward slashes, so the XML path uses one separator style; page 3
        // gives Assets/build/index/page-screen3.png.
        var texturePath = Path.Combine(IndexResPath, string.Format( "page-screen{0}.png", p_page_index ) ).Replace('\\', '/');
        SaveScreenToFile( texturePath );

        // Write xml entry
        m_xwriter.WriteStartElement( "page-entry" );
        m_xwriter.WriteAttributeString( "texture", texturePath );
        m_xwriter.WriteAttributeString( "prefab", entry.AssetPath );
        m_xwriter.WriteAttributeString( "index", p_page_index.ToString() );
        m_xwriter.WriteEndElement();

        m_screen_shots_paths.Add( texturePath );
        
        yield return new WaitForEndOfFrame();

        // The page root is a separate object, so it goes along with the instantiated prefab.
        Destroy( pageRoot );
        Destroy( pageInstance );

        // Start next page
        PendingPageProcess( p_page_index + 1 );
    }
}
