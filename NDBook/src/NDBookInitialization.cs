/*
 * Gives the NDBook on this object its own copy of the book index prefab from the startup
 * parameters, and first checks through Inv.Ensure that the prefab is present.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(NDBook))]
class NDBookInitialization : MonoBehaviour 
{
    void Awake()
    {
        NDBookStarupParameters starupParams = Inv.NotNull(NDBookStarupParameters.Instance);
        NDBook                 book         = Inv.NotNull(GetComponent<NDBook>());
        
               
        GameObject bookIndexGameObject = starupParams.BookIndexPrefab;
        Inv.Ensure(bookIndexGameObject != null, "Book bundle does not conatint 'Book.Index' object !");

        book.BookIndex = (GameObject)Instantiate(bookIndexGameObject);
        // The copy is deactivated together with all its children, so the index starts out hidden.
        book.BookIndex.SetActiveRecursively(false);
        
    }
}
