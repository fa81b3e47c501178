using UnityEngine;
using System;

// атрибут с передачей параметров для создания игрового объекта с подключением синглтона
class AutoCreateGameObjectAttribute : Attribute {
    /// <summary>
    /// CheckAutoCreate reads this attribute, not AutoCreatedSingletonAttribute.
    /// </summary>
    public AutoCreateGameObjectAttribute(bool autoCreateObject) {
        this.autoCreate = autoCreateObject;
    }
    public bool AutoCreate { get { return this.autoCreate; } }
    private bool autoCreate;
}
