/*
 * Keeps a list of immediate-mode GUI windows keyed by random Guids and draws the visible ones on
 * each OnGUI pass. CreateWindow registers an entry centred in the native area. The setters and
 * getters reach an entry through WindowDelegate, which logs a warning for an unknown id, and
 * DestroyWindow removes it. New windows start hidden, so ShowWindow must be called before they are
 * drawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

internal sealed class GuiWindowManager : MonoBehaviourSingleton<GuiWindowManager>
{
    public bool DrawDebugFrame = false;

    public float NativeWidth = 1024.0f;
    public float NativeHeight = 768.0f;

    public GuiScaling.GuiScaleMode ScaleMode = GuiScaling.GuiScaleMode.Center;

    /// <summary>
    /// Numeric Unity window ids are handed out from here in list order on every pass, so a window's
    /// id shifts when an earlier window is removed or hidden.
    /// </summary>
    public int WindowIdStartRange = 100;

    private class WindowEntry
    {
        public Guid windowId;
        public Action<object> handler;
        public Rect rect;
        public object userData;
        public string caption;
        public bool   canDrag;
        public bool   isVisible;
    }

    private List<WindowEntry> m_windows = new List<WindowEntry>();

    private WindowEntry WindowById(Guid windowId)
    {        
        return m_windows.Find(w => w.windowId == windowId);
    }

    private void WindowDelegate(Guid windowId, Action<WindowEntry> action)
    {
        WindowEntry entry = WindowById(windowId);
        if (entry != null)
        {
            action(entry);
        }
        else
        {
            Logs.LogW("Attempt to access to unregistered window [{0}]", windowId);
        }        
    }

    /// <summary>
    /// Centres a rect of the given size in NativeWidth x NativeHeight; with the defaults, 512 x 200
    /// lands at (256, 284).
    /// </summary>
    public Rect CenterRect(float width, float height) 
    {
        Rect rect = new Rect();

        rect.x = (NativeWidth  - width)/2;
        rect.y = (NativeHeight - height)/2;
        rect.width  = width;
        rect.height = height;

        return rect;
    }

    public Guid CreateWindow(Action<object> handler)
    {
        GuiWindowManager.WindowEntry window = new WindowEntry();
        window.canDrag = true;
        window.caption = "Window";
        window.handler = handler;
        window.windowId = Guid.NewGuid();
        window.rect = CenterRect(NativeWidth / 2, 200);
        m_windows.Add(window);
        return m_windows[m_windows.Count - 1].windowId;
    }

    public void DestroyWindow(Guid id)
    {
        int index = m_windows.FindIndex(w => w.windowId == id);

        if (index >= 0)
        {
            m_windows.RemoveAt(index);
        }        
    }

    public void SetWindowCaption(Guid windowId, string text)
    {
        WindowDelegate(windowId, w => w.caption = text);
    }

    public string GetWindowCaption(Guid windowId)
    {
        string result = string.Empty;
        // For an unknown id the warning is logged and an empty string is returned.
        WindowDelegate(windowId, w => result = w.caption);
        return result;
    }

    public void SetWindowUserData(Guid windowId, object userData)
    {    
        WindowDelegate(windowId, w => w.userData = userData);
    }

    public void ShowWindow(Guid windowId, bool isVisible)
    {
        WindowDelegate(windowId, w => w.isVisible = isVisible);
    }

    public void MakeWindowDragable(Guid windowId, bool canDrag)
    {
        WindowDelegate(windowId, w => w.canDrag = canDrag);
    }

    public void SetWindowRect(Guid windowId, Rect rect)
    {
        WindowDelegate(windowId, w => w.rect = rect);
    }

    public Rect GetWindowRect(Guid windowId)
    {
        Rect result = new Rect();
        // An unknown id yields a zero rect.
        WindowDelegate(windowId, w => result = w.rect);
        return result;
    }
      
    private void OnGUI()
    {
        int id = WindowIdStartRange;

        foreach (WindowEntry item in m_windows)
        {
            // The window callback runs inside GUI.Window and closes over this entry.
            WindowEntry winEntry = item;
            if (winEntry.isVisible)
            {
                // A visible window without a handler is not drawn.
                if (winEntry.handler != null)
                {
                    // GUI.Window returns the rect after any drag, and it is stored back so a moved
                    // window keeps its place; DragWindow with no arguments makes the whole window
                    // a drag handle.
                    winEntry.rect = GUI.Window(id++, winEntry.rect, wId =>
                    {
                        winEntry.handler(winEntry.userData);

                        if (winEntry.canDrag)
                        {
                            GUI.DragWindow();
                        }

                    }, winEntry.caption);
                }
            }
        }
    }
    
}
