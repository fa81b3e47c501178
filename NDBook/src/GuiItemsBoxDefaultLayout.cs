/*
 * Flow layout: places items left to right with a fixed gap and wraps to a new row when the next
 * item would cross the placement's right edge. IterateOverItemsLayout computes each rectangle and
 * hands it to a callback, and EvaluateItemsPlaces collects them so their order matches the items.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuiItemsBoxDefaultLayout : IItemsBoxElementsLayout
{
    
    private float itemsOffset = 5;

    private delegate void ItemDelegate(Rect elementPlace, IItemsBoxElement element);

    public GuiItemsBoxDefaultLayout()
    {
    }

    private void IterateOverItemsLayout(Rect placement, IEnumerable<IItemsBoxElement> items, ItemDelegate func)
    {
        Vector2 currentPos = new Vector2(itemsOffset, itemsOffset);

        int currentRowItems = 0;
        float currentRowMaxHeight = 0;

        float maxX = 0;
        foreach (var element in items)
        {
            var size = element.Size;
            var place = new Rect(0, 0, size.x, element.Size.y);

            float newX = currentPos.x + size.x;

            // Example: width 200 and items 90 wide: the first goes at x 5, the second at x 100
            // ending at 190, and the third would end at 285, so it wraps to x 5 on a row one
            // offset below the tallest item of the previous row.
            if (newX > placement.width)
            {
                // An item that starts an empty row keeps the current position even when it is too
                // wide.
                if (currentRowItems == 0)
                {
                    place.x = currentPos.x;
                    place.y = currentPos.y;
                }
                currentPos.x = itemsOffset;
                currentPos.y += currentRowMaxHeight + itemsOffset;
                if (currentRowItems > 0)
                {
                    place.x = currentPos.x;
                    place.y = currentPos.y;
                    newX -= size.x;
                }
                currentRowItems = 0;
                currentRowMaxHeight = 0;
                if (newX > maxX)
                {
                    maxX = newX;
                }
            }
            else
            {
                place.x = currentPos.x;
                place.y = currentPos.y;
            }

            if (size.y > currentRowMaxHeight)
            {
                currentRowMaxHeight = size.y;
            }

            ++currentRowItems;
            currentPos.x += size.x + itemsOffset;

            func(place, element);
        }
    }

    public List<Rect> EvaluateItemsPlaces(Rect placement, List<IItemsBoxElement> items)
    {
        var places = new List<Rect>();
        IterateOverItemsLayout(placement, items, (itemPlace, element) =>
        {
            places.Add(itemPlace);
        });
        return places;
    }
}
