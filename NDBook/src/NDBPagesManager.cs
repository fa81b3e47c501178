using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pages manager of the book: gets page prefabs from the INDBPagesSource on the same object,
/// instantiates the pages and destroys them when they are released.
/// </summary>
public class NDBPagesManager : MonoBehaviour, INDBPagesManager
{
    private Dictionary<NDBPage, GameObject> m_page_prefabs = new Dictionary<NDBPage, GameObject>();

    private INDBPagesSource PagesSource
    {
        get { return Inv.NotNull(Utils.CastAnyComponent<INDBPagesSource>(gameObject)); }
    }

    public int PagesCount
    {
        get { return PagesSource.PagesCount; }
    }

    /// <summary>
    /// The callback is not called when the source has no prefab for the page.
    /// </summary>
    public IEnumerator AcquirePageRoutine(int p_index, Action<NDBPage> p_callback)
    {
        GameObject prefab = null;
        yield return StartCoroutine(PagesSource.AcquirePagePrefabRoutine(p_index, (GameObject p_prefab) =>
        {
            prefab = p_prefab;
        }));

        if (prefab == null)
        {
            Logs.LogE("Page [{0}] can't be acquired", p_index);
            yield break;
        }

        GameObject instance = (GameObject)Instantiate(prefab);
        NDBPage page = Inv.NotNull(instance.GetComponent<NDBPage>());
        page.PageIndex = p_index;
        m_page_prefabs[page] = prefab;

        p_callback(page);
    }

    public void ReleasePage(NDBPage p_page)
    {
        NDBObject root = p_page.GetComponent<NDBObject>();
        if (root != null)
        {
            root.RemoveFromScene((GameObject o) => Destroy(o));
        }
        else
        {
            Destroy(p_page.gameObject);
        }

        if (p_page.PageInstance != null)
        {
            Destroy(p_page.PageInstance);
        }

        if (p_page.PageRoot != null)
        {
            Destroy(p_page.PageRoot);
        }

        GameObject prefab;
        if (m_page_prefabs.TryGetValue(p_page, out prefab))
        {
            m_page_prefabs.Remove(p_page);
            PagesSource.ReleasePrefab(prefab);
        }
    }
}
