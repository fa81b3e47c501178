/*
 * Runtime contract checks: each Ensure throws a plain Exception starting with "Invariant fail"
 * when its condition is false, and the null helpers build on Ensure with the type name in the
 * message.
 */
using System;

// класс для подтверждения инвариантов контракта
public static class Inv {
    public static void Ensure(bool invCondition) {
        if (!invCondition) {
            throw new Exception("Invariant fail");
        }
    }
    
    public static void Ensure(bool invCondition, string formatedText, params object[] paramters) {
        if (!invCondition) {
            // Formatting runs only when arguments are given, so a message with literal braces and
            // no arguments is used unchanged.
            var text = paramters.Length > 0 ? string.Format(formatedText, paramters) : formatedText;
            throw new Exception("Invariant fail: " + text);
        }
    }
    
    /// <summary>
    /// Returns its argument, so the check can be chained inline.
    /// </summary>
    public static T NotNull<T>(this T obj) where T : class {
        Ensure(obj != null, "Object of type [{0}] is NULL !", typeof(T).ToString());
        return obj;
    }

    public static void CheckNotNull<T>(T obj) where T : class  {
        Ensure(obj != null, "There is NULL value of [{0}]", typeof(T));
    }
}
