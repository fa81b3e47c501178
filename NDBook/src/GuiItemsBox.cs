/*
 * Draws a list of IItemsBoxElement items inside a scroll view, at places computed by a pluggable
 * layout, and turns mouse input into selection and pick events. ProcessGui is meant to run inside
 * OnGUI: on Repaint events it first advances the hover and double-click timers, then draws each
 * item with its selection and highlight overlays, then handles input. The places list and the
 * scrollable itemsArea are recomputed when items are added or Placement changes, and ItemsRect
 * recomputes them lazily while the area is still empty. Selection holds at most one index, and
 * SelectionChanged and ItemPicked report it to subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiItemsBox
{
    public bool AllowSelection = true;
    public Color SelectionColor = new Color(Color.blue.r, Color.blue.g, Color.blue.b, 0.2f);
    public Color HighlightColor = new Color(Color.blue.r, Color.blue.g, Color.blue.b, 0.05f);

    public bool PickByDoubleClick = false;
    public bool UseGUILayout = false;

    public GUIStyle style = null;

    private List<IItemsBoxElement> items = new List<IItemsBoxElement>();
    /// <summary>
    /// One rectangle per item, in the same order as items and in scroll-content coordinates; it
    /// stays null until the first layout pass.
    /// </summary>
    private List<Rect> places = null;

    private IItemsBoxElementsLayout layout = null;

    private Vector2 scrollPos = Vector2.zero;

    private Rect placement = new Rect();
    /// <summary>
    /// Bounding size of all places measured from the content origin, used as the scroll view's view
    /// rect so scrolling can reach every item.
    /// </summary>
    private Rect itemsArea = new Rect();

    /// <summary>
    /// SelectItem clears this before adding, so it holds at most one index.
    /// </summary>
    private List<int> selectedIndices = new List<int>();

    /// <summary>
    /// Index of the item under the mouse that is waiting for hover selection, or -1 for none.
    /// </summary>
    private int highlightedIndex = -1;

    /// <summary>
    /// Seconds left before the highlighted item becomes selected, counted down on Repaint in
    /// UpdateState.
    /// </summary>
    private float selectTime = 0;
    /// <summary>
    /// Seconds left for a second click to count as a double click; when it runs out, UpdateState
    /// resets clicksCount.
    /// </summary>
    private float doubleClickTime = 0;
    private int clicksCount = 0;

    public event Action SelectionChanged;

    public event Action<IItemsBoxElement> ItemPicked;

    public IItemsBoxElementsLayout ItemsLayout
    {
        set
        {
            layout = value;
        }
        // Creates a GuiItemsBoxDefaultLayout on first read when none is set; setting a layout does
        // not recompute places, which waits for the next AddItem, AddItemsRange, Placement set or
        // empty ItemsRect read.
        get
        {
            if(layout == null){
                layout = new GuiItemsBoxDefaultLayout();
            }
            return layout;
        }
    }

    public Rect Placement 
    {
        get
        {
            return placement;
        }
        // Lays out again at once because the layouts wrap or size items by the placement width.
        set
        {
            placement = value;
            UpdateItemsLayout();
        }
    }

    public Rect ItemsRect 
    {
        get
        {
            // A zero width or height means no layout pass has produced an area yet; with no items
            // there is nothing to lay out.
            if(itemsArea.width == 0 || itemsArea.height == 0){
                if(items.Count > 0){
                    UpdateItemsLayout();
                }
            }
            return itemsArea;
        }
    }

    public GuiItemsBox(Rect rect)
    {
        placement = rect;
    }

    public GuiItemsBox()
    {
    }

    public void AddItem(IItemsBoxElement item)
    {
        items.Add(item);
        UpdateItemsLayout();
    }

    public void AddItemsRange( IEnumerable<IItemsBoxElement> itemsRange)
    {
        items.AddRange(itemsRange);
        UpdateItemsLayout();
    }

    /// <summary>
    /// Resets selection and click timers along with the items; places keeps its old rectangles
    /// until the next layout pass, but the drawing loop runs over items, so none are drawn.
    /// </summary>
    public void ClearItems(){
        items.Clear();
        selectedIndices.Clear();
        doubleClickTime = 0;
        clicksCount = 0;
        selectTime = 0;
    }

    public IList<IItemsBoxElement> Items
    {
        get { return items; }
    }

    public int SelectedIndex 
    {
        set
        {
            Logs.LogW("ItemsBox.SelectedIndex.set not implemented !");
        }
        get
        {
            return selectedIndices.Count == 0 ? -1 : selectedIndices[0];
        }
    }

    public IItemsBoxElement SelectedItem
    {
        get
        {
            return selectedIndices.Count == 0 ? null : items[selectedIndices[0]];
        }
    }

    public void ProcessGui()
    {
        // Timers advance only on Repaint because OnGUI runs several times per frame for different
        // events, while Time.deltaTime is a per-frame value.
        if(Event.current.type == EventType.Repaint)
        {
            UpdateState();
        }

        if (UseGUILayout)
        {
            // In layout mode the box and the placement-based view rect are not used for drawing,
            // yet ProcessInput still hit-tests against placement.
            scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.ExpandHeight(true));
        }
        else
        {
            GUI.Box(placement, string.Empty, style);
            scrollPos = GUI.BeginScrollView(placement, scrollPos, itemsArea);
        }

        for(int i=0; i<items.Count; i++){
            items[i].Draw(places[i]);

            // The overlays are drawn after the item so they tint it; a highlighted item gets
            // HighlightColor on top of any selection color.
            if(IsSelected(i))
            {
                Drawing.DrawSolidRect(places[i], SelectionColor);
            }

            if(highlightedIndex == i)
            {
                Drawing.DrawSolidRect(places[i], HighlightColor);
            }
        }

        if (UseGUILayout)
        {
            GUILayout.EndScrollView();
        }
        else
        {
            GUI.EndScrollView();
        }

        // Input is handled after EndScrollView, so the mouse position is in outer GUI space and
        // ProcessInput converts it itself.
        ProcessInput();
    }

    private bool IsSelected(int index)
    {
        return selectedIndices.Contains(index);
    }

    private void SelectItem(int index)
    {
        selectedIndices.Clear();
        selectedIndices.Add(index);
        RaiseSelectionChanged();
    }

    private void UpdateState()
    {
        if (doubleClickTime > 0)
        {
            doubleClickTime -= Time.deltaTime;
            if (doubleClickTime <= 0)
            {
                doubleClickTime = 0;
                clicksCount = 0;
            }
        }

        if (selectTime > 0)
        {
            // The countdown runs only while an item is highlighted; otherwise it is cancelled.
            // Example: hovering an unselected item for 0.5 seconds of Repaint frames selects it
            // and drops the highlight.
            if (highlightedIndex >= 0)
            {
                selectTime -= Time.deltaTime;
                if (selectTime <= 0)
                {
                    selectTime = 0;
                    // Do Select for that.
                    SelectItem(highlightedIndex);
                    highlightedIndex = -1;
                }
            }
            else
            {
                selectTime = 0;
            }
        }
    }

    private void ProcessInput()
    {
        if (!AllowSelection)
        {
            return;
        }

        var mousePos = Event.current.mousePosition;
        // Leaving the box, or having nothing to pick, cancels any pending double click and hover
        // selection.
        if (!placement.Contains(mousePos) || items.Count == 0)
        {
            doubleClickTime = 0;
            clicksCount = 0;
            selectTime = 0;
            return;
        }

        // Converts to content coordinates by subtracting the box origin and adding the scroll
        // offset. Example: placement.x 100, scrollPos.x 20 and mouse x 150 give 70.
        mousePos.x -= placement.x - scrollPos.x;
        mousePos.y -= placement.y - scrollPos.y;

        Func<int> getItemIndex = () => places.FindIndex(place => place.Contains(mousePos));
        if (!PickByDoubleClick)
        {
            // Moving onto no item gives -1, which also sets the timer, but UpdateState then drops
            // it because highlightedIndex is -1.
            int index = getItemIndex();
            if (index != highlightedIndex)
            {
                if (IsSelected(index))
                {
                    highlightedIndex = -1; // No highlight selected items.
                }
                else
                {
                    selectTime = 0.5f;  // Stay half second above item to select it.
                    highlightedIndex = index;
                }
            }
        }

        // Only left mouse button presses select or pick.
        if(Event.current.type == EventType.mouseDown && Event.current.button == 0)
        {
            var itemIndex = getItemIndex();
            if (PickByDoubleClick)
            {
                if(itemIndex != -1){
                    // A click on another item than the selected one starts a new double click.
                    if (!IsSelected(itemIndex))
                    {
                        clicksCount = 0;
                    }
                    // Example: a first click on an unselected item counts 1, selects it and opens
                    // a 0.3 second window; a second click inside the window counts 2 and picks it.
                    // If the window runs out first, UpdateState resets the count and the next
                    // click only selects again.
                    ++clicksCount;
                    if (clicksCount == 2)
                    {
                        clicksCount = 0;
                        doubleClickTime = 0;
                        // Double click was occurred.
                        // Pick item only when it is the selected one.
                        if (selectedIndices.Count == 1 && selectedIndices[0] == itemIndex)
                        {
                            RaiseItemPicked(itemIndex);
                        }
                    }
                    else
                    {
                        doubleClickTime = 0.3f;
                        SelectItem(itemIndex);
                    }
                }
                else{
                    // A click on empty space inside the box deselects, raising SelectionChanged
                    // only when something was selected.
                    if(selectedIndices.Count != 0){
                        selectedIndices.Clear();
                        RaiseSelectionChanged();
                    }
                }
            }
            else{
                // Without double-click picking, one press both selects and picks the item.
                if(itemIndex != -1)
                {
                    SelectItem(itemIndex);
                    highlightedIndex = -1; // No highlight selected items.
                    RaiseItemPicked(itemIndex);
                }
            }
        }
    }

    private void RaiseSelectionChanged()
    {
        if(SelectionChanged != null){
            SelectionChanged();
        }
    }

    private void RaiseItemPicked(int itemIndex)
    {
        if(ItemPicked != null){
            ItemPicked(items[itemIndex]);
        }
    }

    private void UpdateItemsLayout()
    {
        // Example: places (5,5,90,30) and (100,5,90,30) give an itemsArea of 190 by 35.
        places = ItemsLayout.EvaluateItemsPlaces(placement, items);
        itemsArea = new Rect(0, 0, 0, 0);
        foreach (var place in places)
        {
            var rightEnd = place.x + place.width;
            if (rightEnd > itemsArea.width)
            {
                itemsArea.width = rightEnd;
            }
            var bottom = place.y + place.height;
            if (bottom > itemsArea.height)
            {
                itemsArea.height = bottom;
            }
        }
    }
}
