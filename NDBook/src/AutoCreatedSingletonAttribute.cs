/*
 * Class-only attribute with a public AutoCreate field that defaults to true.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
class AutoCreatedSingletonAttribute : Attribute {
    public bool AutoCreate = true;
}
