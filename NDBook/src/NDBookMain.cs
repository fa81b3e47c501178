/*
 * Builds streaming-asset URLs for the current platform and fetches the book description and index
 * asset bundles. It copies what the player needs into NDBookStarupParameters and loads the
 * ndbook-player level. While it waits, it draws a spinning image near the bottom-right corner.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Book main controller 
/// </summary>
public class NDBookMain : MonoBehaviour
{
    public Texture2D    LoadImage;
    /// <summary>
    /// Passed as the cache version to both bundle requests, and on to the player through
    /// NDBookStarupParameters.
    /// </summary>
    public int          CacheVersion = 1;

    private float       m_rot;

    string GetBundleURL(string p_bundle_name)
    {
        // Any platform not matched below uses the StreamingAssets folder under the data path.
        // Android reads from inside the package through jar:file and the '!/assets/' path, and iOS
        // reads from the Raw folder.
        string urlPrefix = "file://" + Application.dataPath + @"/StreamingAssets/";

        if ( Application.platform == RuntimePlatform.Android ) 
        {
            urlPrefix = "jar:file://" + Application.dataPath + @"!/assets/";
        }
        else if ( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            urlPrefix = "file://" + Application.dataPath + @"/Raw/";
        }

        return urlPrefix + p_bundle_name;
    }

    IEnumerator Start ()
    {
        string  descBundleUrl  = GetBundleURL("Book-Description.bundle"), 
                indexBundleUrl = GetBundleURL("Book-Index.bundle");

        WWW descLoader  = Utils.RequestWWWAssetBundle(descBundleUrl,  CacheVersion);
        Logs.Log("Attempt to load book description bundle by URL '{0}'", descBundleUrl);

        // Both requests start before either is waited on, so the two bundles load at the same
        // time.
        WWW indexLoader = Utils.RequestWWWAssetBundle(indexBundleUrl, CacheVersion);
        Logs.Log("Attempt to load book index bundle by URL '{0}'", indexBundleUrl);

        //   WAIT

        yield return descLoader;
        // Waiting on both in turn means this point is reached only when both requests are done,
        // whether they succeeded or not.
        yield return indexLoader;

        Logs.Log("Loading done");

        if (string.IsNullOrEmpty(descLoader.error) &&
            string.IsNullOrEmpty(indexLoader.error))
        {
            Logs.Log("Loaded. Attempt to initialize player scene");

            AssetBundle        descBundle  = descLoader.assetBundle;
            AssetBundle        indexBundle = indexLoader.assetBundle;

            GameObject         descGameObject  = (GameObject)descBundle.Load("Book-Description", typeof(GameObject));
            // Without the object the player can't start, so it stays in this scene.
            if (descGameObject == null)
            {
                Logs.LogE("Fail to load book description object !!!");
                yield break;
            }

            NDBookDescription   desc        = descGameObject.GetComponent<NDBookDescription>();

            NDBookStarupParameters.Instance.Pages           = desc.Pages;
            NDBookStarupParameters.Instance.Parameters      = desc.Parameters;

            // An empty bundle name gives just the platform prefix, which is stored as the bundle
            // base path.
            NDBookStarupParameters.Instance.BundlePath      = GetBundleURL(string.Empty);
            NDBookStarupParameters.Instance.BookIndexPrefab = (GameObject)indexBundle.Load("Book-Index");

            NDBookStarupParameters.Instance.CacheVersion    = CacheVersion;

            // release loaded stuff
            descLoader.Dispose();
            indexLoader.Dispose();

            // wait until end of current frame - just in case
            yield return new WaitForEndOfFrame();

            Application.LoadLevel("ndbook-player");
        }
        else
        {
            Logs.LogW("Fail to loade asset bundle. Error:");
            // The description error is logged, or the index error when only the index bundle
            // failed.
            Logs.LogW(string.IsNullOrEmpty(descLoader.error) ? indexLoader.error : descLoader.error);

            descLoader.Dispose();
            indexLoader.Dispose();
        }
    }

    void OnGUI()
    {
        if ( LoadImage == null )
            return;

        Rect pos;

        pos = new Rect();
        
        pos.xMin = 0.0f;
        pos.xMax = Screen.width / 4.0f;
        
        pos.yMin = 0.0f;
        // The image rect is a square a quarter of the screen wide, for example 300 by 300 on a
        // 1200-wide screen.
        pos.yMax = pos.xMax;

        // Setting GUI.matrix before drawing makes the texture draw rotated by m_rot around its own
        // center.
        GUI.matrix = GetImageMatrix(m_rot, pos);
        GUI.DrawTexture(pos, LoadImage);
    }

    void Update ()
    {
        // Advances 140 degrees per second of frame time; OnGUI reads the angle.
        m_rot += 140.0f * Time.deltaTime;
    }

    /// <summary>
    /// Builds a matrix that moves the rect's center to the origin, rotates around z, then shifts by
    /// (screen width - rect width, screen height - rect height). The rect must start at (0,0) for
    /// this to rotate it around its center. A 300 square on a 1200x800 screen ends up centred at
    /// (900, 500).
    /// </summary>
    private static Matrix4x4 GetImageMatrix(float rotAngle, Rect rect)
    {
        Rect dimension = rect;

        Vector3 trPosition = Vector3.zero;

        trPosition.x = - ((dimension.xMax - dimension.xMin) / 2.0f);
        trPosition.y = - ((dimension.yMax - dimension.yMin) / 2.0f);

        Matrix4x4 rotMatrix = Matrix4x4.TRS
        (
            Vector3.zero,
            Quaternion.Euler(0, 0, rotAngle),
            Vector3.one
        );

        Matrix4x4 transCenterMatrix = Matrix4x4.TRS
        (
            trPosition,
            Quaternion.identity,
            Vector3.one
        );

        trPosition.x = Screen.width - rect.width;
        trPosition.y = Screen.height - rect.height;

        Matrix4x4 transOffsetMatrix = Matrix4x4.TRS
        (
            trPosition,
            Quaternion.identity,
            Vector3.one
        );
        return transOffsetMatrix * (rotMatrix * transCenterMatrix);
    }

    /// <summary>
    /// Returns the rect moved so it is centred on the screen; a 300 square at (0,0) on a 1200x800
    /// screen moves to (450, 250).
    /// </summary>
    private static Rect GetImageRect(Rect rect)
    {
        Rect dimension = rect;

        Vector3 trPosition = Vector3.zero;

        trPosition.x = -((dimension.xMax - dimension.xMin));
        trPosition.y = -((dimension.yMax - dimension.yMin));

        trPosition.x = (Screen.width - rect.width) / 2.0f;
        trPosition.y = (Screen.height - rect.height) / 2.0f;

        rect.x += trPosition.x;
        rect.y += trPosition.y;

        return rect;
    }
}
