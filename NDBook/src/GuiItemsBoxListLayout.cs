/*
 * Computes item rectangles in one of two modes chosen by multiRows: a grid of equal cells sized to
 * the widest and tallest item, or a vertical list where each item spans the full placement width
 * at its own height.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuiItemsBoxListLayout : IItemsBoxElementsLayout
{
    public bool multiRows = true;
    public float itemsOffset = 5;

    public GuiItemsBoxListLayout(bool useMultirows)
    {
        multiRows = useMultirows;
    }

    public List<Rect> EvaluateItemsPlaces(Rect placement, List<IItemsBoxElement> items)
    {
        return multiRows ? EvaluateMultiRowsPlaces(placement, items) : EvaluateSingleRowPlaces(placement, items);
    }

    private List<Rect> EvaluateMultiRowsPlaces(Rect placement, List<IItemsBoxElement> items)
    {
        List<Rect> result = new List<Rect>();
        float itemsMaxWidth = 0;
        float itemsMaxHeight = 0;
        foreach(var item in items)
        {
            var itemSize = item.Size;
            result.Add(new Rect(0, 0, itemSize.x, itemSize.y));

            if(itemsMaxWidth < itemSize.x){
                itemsMaxWidth = itemSize.x;
            }
            if(itemsMaxHeight < itemSize.y){
                itemsMaxHeight = itemSize.y;
            }
        }

        // Each cell takes the widest item and one offset, so the last column ends at the latest
        // on the placement's right edge. Example: width 400 and widest item 90 give 4 per row.
        int itemsPerRow = (int)(placement.width / (itemsMaxWidth + itemsOffset));
        // A placement narrower than one cell, or zero wide, still gets one item per row.
        if(itemsPerRow == 0){
            itemsPerRow = 1;
        }

        // Setup items positions.
        int placedItemsCount = 0;
        float posX = itemsOffset;
        float posY = itemsOffset;
        // Example: three per row with cells 90 by 30 put the items at x 5, 100 and 195 on y 5, and
        // the fourth wraps to x 5, y 40.
        for (int i = 0; i < result.Count; i++)
        {
            var r = result[i];
            r.x = posX;
            r.y = posY;
            result[i] = r;
            ++placedItemsCount;
            if (placedItemsCount == itemsPerRow)
            {
                posX = itemsOffset;
                posY += itemsMaxHeight + itemsOffset;
                placedItemsCount = 0;
            }
            else
            {
                posX += itemsMaxWidth + itemsOffset;
            }
        }
        return result;
    }

    private List<Rect> EvaluateSingleRowPlaces(Rect placement, List<IItemsBoxElement> items)
    {
        List<Rect> result = new List<Rect>();

        // Items stack downward from y 5 at x 0 with no horizontal offset. Example: heights 20 and
        // 30 give y 5 and 30, and a third item would start at y 65.
        float posY = itemsOffset;

        foreach (var item in items)
        {
            var itemSize = item.Size;

            var r = new Rect(0, posY, placement.width, itemSize.y);

            result.Add(r);

            posY += itemSize.y + itemsOffset;
        }
        return result;
    }
}
