/*
 * The book shelf scene. On Start it finds the bundle files for the current platform in the asset
 * bundle manager's root folder and loads each one through AssetBundleManager. Each bundle is
 * paired with its Book.Description component. The completion callback given to RunLoaders sets
 * m_shell_is_initialized, which switches OnGUI from the empty initialization view to a scrolling
 * list of covers. Clicking a cover copies that book's pages and parameters into the
 * NDBookStarupParameters object, then loads BookPlayerScene once the frame ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.IO;

/// <summary>
/// NDBook scene (shell).
/// </summary>
public class NDBooksShell : MonoBehaviour 
{
    /// <summary>
    /// Book entry. Saves the relation between asset bundle and book description.
    /// </summary>
    [Serializable]
    public class BookEntry
    {
        public AssetBundle      Bundle;
        public NDBookDescription Description;
    }
    
    /// <summary>
    /// PreloadBooks creates this list and the loader callbacks fill it; ShellGui reads it only
    /// after initialization.
    /// </summary>
    private List<BookEntry> m_books;
    public String BookPlayerScene;

    /// <summary>
    /// Stays false until the RunLoaders completion callback runs; until then OnGUI draws only the
    /// empty initialization view.
    /// </summary>
    private bool m_shell_is_initialized = false;
    private Vector2 m_scroll_position = Vector2.zero;

    /// <summary>
    /// Gets the book bundle name mask for current platform.
    /// </summary>
    /// <returns>Mask of that can be used to find bundle files at disk.</returns>
    /// <item>Windows -  <i ><c>*-pc.bundle</c></i></item>
    /// <item>Mac OSX -  <i><c>*-osx.bundle</c></i></item>
    /// <item>Android OS -  <i><c>*-android.bundle</c></i></item>
    /// <item>iOS (iPhone, iPad...) -  <i><c>*-ios.bundle</c></i></item>
    /// 
    private static String GetBundleFileMask()
    {
        string platform;
        
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                platform = "android";
                break;

            case RuntimePlatform.IPhonePlayer:
                platform = "ios";
                break;

            case RuntimePlatform.OSXEditor:
                platform = "osx";
                break;
                    
            case RuntimePlatform.OSXPlayer:
                platform = "osx";
                break;

            case RuntimePlatform.WindowsEditor:
                platform = "pc";
                break;

            case RuntimePlatform.WindowsPlayer:
                platform = "pc";
                break;

            default:
                // Any other platform throws here, and so does PreloadBooks.
                throw new Exception(String.Format("Currently unsupported platform '{0}'", Application.platform));
        }

        // For example, on Android the mask is *-android.bundle.
        return String.Format("*-{0}.bundle", platform);
    }
	void Start () 
    {
        PreloadBooks();
	}

    void PreloadBooks()
    {
        String FILE_URL_PREFIX = "file://";

        String bundlesPath = AssetBundleManager.Instance.RootBundlesPath;
        // The manager's root can be a file URL, but DirectoryInfo needs a plain path, so the
        // prefix is stripped.
        if (bundlesPath.StartsWith(FILE_URL_PREFIX))
        {
            bundlesPath = bundlesPath.Substring(FILE_URL_PREFIX.Length);
        }

        // We need it because Android API does not create this folder if missing.
        if (!Directory.Exists(bundlesPath))
        {
            Directory.CreateDirectory(bundlesPath);
        }

        Logs.Log("PATH = '{0}'", bundlesPath);

        List<AssetBundleLoader> loaders = new List<AssetBundleLoader>();
        m_books = new List<BookEntry>();

        String fileMask = GetBundleFileMask();
        DirectoryInfo di = new DirectoryInfo(bundlesPath);
        FileInfo[] files = di.GetFiles(fileMask);
        foreach (FileInfo file in files)
        {
            Logs.Log("Found book '{0}'", file.Name);
            AssetBundleLoader loader = new AssetBundleLoader(file.Name, (AssetBundle bundle)=>
            {
                // Each book bundle needs a GameObject named Book.Description; if it is missing,
                // descGameObject is null and GetComponent throws.
                GameObject descGameObject   = (GameObject)bundle.Load("Book.Description", typeof(GameObject));

                BookEntry entry = new BookEntry()
                {
                    Bundle = bundle,
                    Description = descGameObject.GetComponent<NDBookDescription>()
                };
                m_books.Add(entry);
            });

            // A download error is only logged, and that book is never added to the list.
            loader.OnWWWError += (string errorText) => 
            {
                Logs.LogW("There is www error: '{0}'", errorText);
            };
            
            loaders.Add(loader);
        }

        AssetBundleManager.Instance.RunLoaders(loaders.ToArray(), () => 
        {
            m_shell_is_initialized = true;            
        });
    }


    System.Collections.IEnumerator LoadPlayerScene()
    {
        // Holds the level load back until the current frame has finished rendering.
        yield return new WaitForEndOfFrame();
        Application.LoadLevel(BookPlayerScene);
    }
    private void InitializationGui()
    {
    }

    private void ShellGui()
    {
        Rect viewRect = new Rect(10, 50, Screen.width - 20, Screen.height - 60);
        GUI.Box(viewRect, String.Empty);

        // Each row is 150 high with a 10 gap, so book n starts at y = n * 160.
        float bookHeight = 150;

        // The content is as tall as the rows of books and the scroll is kept, so books past the
        // bottom can be scrolled to.
        m_scroll_position = GUI.BeginScrollView(viewRect, m_scroll_position, new Rect(0, 0, viewRect.width, m_books.Count * (bookHeight + 10)));

        for (int n = 0; n < m_books.Count; n++)
        {
            BookEntry entry     = m_books[n];
            Texture   cover     = entry.Description.Cover;

            float     covAspect = ((float)cover.width) / cover.height; 
            // The width keeps the cover's aspect ratio: a 300 by 450 cover drawn 150 high is 100
            // wide.
            float     bookWidth = covAspect * bookHeight;
                
            if (GUI.Button(new Rect(5, (n * (bookHeight + 10)), bookWidth, bookHeight), cover))
            {
                // Instance is looked up by type, so the scene needs an NDBookStarupParameters
                // object. The pages and parameters written here are what the initialization
                // components read from it.
                NDBookStarupParameters starupParams = NDBookStarupParameters.Instance;
                starupParams.Pages        = entry.Description.Pages;
                starupParams.Parameters   = entry.Description.Parameters;
                
                StartCoroutine(LoadPlayerScene());
            }

            GUI.Label(new Rect(10 + bookWidth, n * (bookHeight + 10), 200, 25), entry.Description.Parameters.Name);
        }

        GUI.EndScrollView();
    }
    void OnGUI()
    {
        if (m_shell_is_initialized)
        {
            ShellGui();
        }
        else
        {
            InitializationGui();
        }
    }
}
