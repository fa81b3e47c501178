/*
 * Grows or shrinks an array passed by reference by one element and stores the resized array back
 * in the caller's variable. Remove looks up the first element equal to the value and passes its
 * index to RemoveAt. RemoveAt keeps the remaining elements in their order.
 */
using UnityEngine;
using System;

public static class ArrayUtils
{
    /// <summary>
    /// A null array stays null and the value is dropped.
    /// </summary>
    public static void Add<T>(ref T[] p_array, T p_value)
    {
        if (p_array == null)
        {
            return;
        }
        Array.Resize(ref p_array, p_array.Length + 1);
        p_array[p_array.Length - 1] = p_value;
    }

    /// <summary>
    /// A negative index is ignored, so a value that Remove does not find (FindIndex gives -1)
    /// changes nothing. An index past the end fails the Inv.Ensure check.
    /// </summary>
    public static void RemoveAt<T>(ref T[] p_array, int p_index)
    {
        if (p_index < 0)
        {
            return;
        }
        Inv.Ensure(p_index <= p_array.Length - 1, "Bad array's element index [{0}], required within [0..{1}]", p_index, p_array.Length - 1);

        if (p_index == p_array.Length - 1)
        {
            Array.Resize(ref p_array, p_array.Length - 1);
        }
        else if (p_index == 0)
        {
            T[] new_array = new T[p_array.Length - 1];
            Array.Copy(p_array, 1, new_array, 0, p_array.Length - 1);
            p_array = new_array;
        }
        else
        {
            // Example: removing index 1 from [a,b,c,d] saves the tail [c,d], resizes to [a,b,c],
            // then writes the tail from index 1, giving [a,c,d].
            int tail_count = p_array.Length - p_index - 1;
            T[] tail_elems = new T[tail_count];
            Array.Copy(p_array, p_index + 1, tail_elems, 0, tail_count);
            Array.Resize(ref p_array, p_array.Length - 1);
            Array.Copy(tail_elems, 0, p_array, p_index, tail_count);
        }
    }

    public static void Remove<T>(ref T[] p_array, T p_value)
    {
        if (p_array == null)
        {
            return;
        }
        // Only the first match is removed.
        int index = Array.FindIndex(p_array, v => v.Equals(p_value));
        RemoveAt<T>(ref p_array, index);
    }
}
