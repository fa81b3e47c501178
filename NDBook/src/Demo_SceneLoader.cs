/*
 * A demo object that survives scene loads. It loads the asset bundle named for the current
 * platform through AssetBundleManager, and once the bundle arrives it offers buttons that load
 * Scene01 or Scene02. Awake makes sure the data folder exists and shows an error dialog if the
 * folder can't be created. OnGUI draws the data paths and an Exit button every frame. The Load
 * button shows while no bundle is held; the loader callback stores the bundle, and that switches
 * the GUI to the scene buttons.
 */
using System;
using System.IO;

using UnityEngine;

/*
 * 参考記事 AssetBundle
 * http://answers.unity3d.com/questions/151501/loading-scene-in-asset-bundle.html
 * 
 */

public class Demo_SceneLoader : MonoBehaviour
{
    [Serializable]
    public class BundleDesc
    {
        public RuntimePlatform Platform;
        public String BundleName;
    }

    /// <summary>
    /// Set in the inspector: maps platforms to bundle file names, and the first entry that matches
    /// the running platform is used.
    /// </summary>
    public BundleDesc[] BundlesToLoad;

    private AssetBundle m_bundle;
	
    private string DataPath
    {
        get {
            // The editor uses the project's Assets folder; built players use the persistent
            // per-user data folder.
            return Application.isEditor ? Application.dataPath : Application.persistentDataPath;
        }    
    }

    void Awake()
    {
        // Keeps this object, and the bundle it holds in m_bundle, alive when Scene01 or Scene02 is
        // loaded.
        DontDestroyOnLoad(gameObject);

        
        String dataPath = DataPath;
        if (!Directory.Exists(dataPath))
        {
            try {Directory.CreateDirectory(dataPath);}
            catch (Exception ex)
            {
                GuiDialogBoxManager.ShowDialogOk(ex.Message, "Error when creating directory");
                return;
            }
        }
    }

    private String GetBundleName()
    {
        foreach(BundleDesc desc in BundlesToLoad)
        {
            if (desc.Platform == Application.platform)
            {
                return desc.BundleName;
            }
        } 
        // Used when no entry matches; this empty name is still handed to the loader.
        return String.Empty;
    }

    void OnGUI()
    {
        GUI.Label(new Rect(0, 100,Screen.width, 25), String.Format("Application.dataPath = '{0}'", Application.dataPath));
        GUI.Label(new Rect(0, 130,Screen.width, 25), String.Format("Application.persistentDataPath = '{0}'", Application.persistentDataPath));

        if (GUI.Button(new Rect(Screen.width - 80, 10, 75, 25), "Exit"))
        {
            Application.Quit();
        }

        // Only the loader callback sets m_bundle, so the Load button stays until the bundle has
        // arrived.
        if (m_bundle == null)
        {
            if (GUI.Button(new Rect(10, 10, 75, 25), "Load"))
            {
                string bundleName = GetBundleName();
                Logs.Log("Bundle = [{0}]", bundleName);

                // 第一引数の設定を失敗するとコケるよ．理由は↑を確認して．
                AssetBundleLoader loader = new AssetBundleLoader(bundleName, (AssetBundle bundle) =>
                {
                    m_bundle = bundle;
                });

                AssetBundleManager.Instance.RunLoader(loader);
            } 
        }
        else
        {
            GUI.Label(new Rect(10, 10, 175, 25), "asset bundle loaded");
        }

        if (m_bundle == null)
        {
            return;
        }

        if (GUI.Button(new Rect(10, 40, 150, 25), "Load Scene01"))
        {
            Application.LoadLevel("Scene01");
        }

        if (GUI.Button(new Rect(10, 70, 150, 25), "Load Scene02"))
        {
            Application.LoadLevel("Scene02");
        }
    }
}
