using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NDBook description asset (text file) that is loaded when playing a book.
/// This file contain pages' list and other informations.
/// </summary>
public class NDBookDescription : MonoBehaviour 
{
    /// <summary>
    /// Book parameters that set the screen characteristics, background color and letter name.
    /// </summary>
    public BookParameters Parameters;

    /// <summary>
    /// Bok cover.
    /// </summary>
    public Texture Cover;

    /// <summary>
    /// Asset names of book pages (prefabs).
    /// </summary>
    public List<String> Pages;
}
