/*
 * On Awake, copies the page names, the bundle path and the cache version from the startup
 * parameters into the NDBPagesSourceMultipleBundles component on this same object.
 */
using UnityEngine;

[RequireComponent(typeof(NDBPagesSourceMultipleBundles))]
public class NDBPagesSourceInitialization : MonoBehaviour 
{
	void Awake ()
    {
        NDBookStarupParameters starupParams = Inv.NotNull(NDBookStarupParameters.Instance);
        NDBPagesSourceMultipleBundles pagesSource = Inv.NotNull(GetComponent<NDBPagesSourceMultipleBundles>());

        pagesSource.PageNames = starupParams.Pages;
        pagesSource.BundlePath = starupParams.BundlePath;
        pagesSource.CacheVersion = starupParams.CacheVersion;
	}
}
