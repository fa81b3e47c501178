/*
 * Shows the given WWW error text in an OK dialog box.
 */
using System;
using UnityEngine;

public class Demo_WWWErrorHandler : MonoBehaviour
{
    public void DoAction(String p_text)
    {
        GuiDialogBoxManager.ShowDialogOk(p_text, "WWW Error");
    }
}
