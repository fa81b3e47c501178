using System.Collections.Generic;
using System;

/// <summary>
/// Класс - хранилище для параметров объекта - параметры типизированы, значения вычиcляемые.
/// "Хорошего" декодера параметров нету - поэтому класс не является "full-serializable" - а именно конвертит данные
/// в двоичный массив и после создания объекта, необходимо вызвать метод Restore().
/// При записи значения в хранилище - данные сериализируются в двоичный массив, указанный в свойстве Storage.
/// Покамест "артефакт" - в некоторых случаях - когда каких-нибудь данных нету в двоичном представлении параметров - то при
/// чтении данных происходит ссылка на "родительский" ParametersStorage - где данные могут быть найдены
/// </summary>
[Serializable]
public class ParametersStorage {
    // двоичные данные
    [UnityEngine.SerializeField]
    private byte[] m_storage;
    // превью параметров
    [NonSerialized]
    private Dictionary<string, object> m_parameters;
    // родитель - "подхватывается" параметрами, у которых значение - ParametersStorage
    [NonSerialized]
    private ParametersStorage m_parent;

    public ParametersStorage() {
    }

    /// <summary>
    /// Получение/установка параметра
    /// </summary>
    /// <param name="p_param_name">Имя параметра</param>
    public object this[string p_param_name] {
        get {
            // если нету превью - пытаемся декодировать двоичные данные
            if (m_parameters == null) {
                if (m_storage == null) {
                    // With no stored bytes the preview is not created, so every get returns null
                    // until something is set.
                    return null;
                }
                Restore();
            }
            object result;
            // A missing key and a stored null both read as null.
            return m_parameters.TryGetValue(p_param_name, out result) ? result : null;
        }
        set {
            // если не создано превью - восстанавливаем его из двоичных данных
            if (m_parameters == null) {
                Restore();
            }
            // устанавливаем параметр
            m_parameters[p_param_name] = value;
            // A nested storage gets this object as its parent, so a change inside it is written
            // back up the chain.
            if (value is ParametersStorage) {
                (value as ParametersStorage).m_parent = this;
            }
            // сохраняем в двоичный квид
            Store();
        }
    }

    /// <summary>
    /// Сохраняет текущее превью в Storage
    /// </summary>
    public void Store() {
        var rws = new RWStream();
        // пишем через RWHelper
        RWHelper.ScopedWrite(rws, (writer) => {
            if (m_parameters == null) {
                // The layout is a count, then pairs of name and encoded value.
                writer.WriteInt32(0);
            } else {
                writer.WriteInt32(m_parameters.Count);
                foreach (var entry in m_parameters) {
                    writer.WriteObj(entry.Key);
                    // Null is written as the marker string "#NULL#", so a real string with that
                    // text also reads back as null.
                    ParametersSerializationManager.EncodeValue(writer, entry.Value == null ? "#NULL#" : entry.Value);
                }
            }
        });
        m_storage = rws.CopyInternalBuffer();
        // Changes in the child are written into the parent's bytes, recursing up to the root.
        if (m_parent != null){
            m_parent.Store();
        }
    }

    /// <summary>
    /// Востановляет превью из двоичного представления
    /// </summary>
    public void Restore() {
        // если не было двоичного представления - создаём пустое превью.
        if (m_storage == null) {
            if (m_parameters == null) {
                m_parameters = new Dictionary<string, object>();    
            }
            return;
        }
        var rws = new RWStream();
        // пишем двоичные данные
        RWHelper.ScopedWrite(rws, (writer) => {
            writer.WriteRaw(m_storage, 0, m_storage.Length);
        });
        m_parameters = new Dictionary<string, object>();
        // читаем двоичные данные
        RWHelper.ScopedRead(rws, (reader) => {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) {
                var name = reader.ReadObj() as string;
                var decoded = ParametersSerializationManager.DecodeValue(reader);
                // Turns the null marker back into a real null before storing the entry.
                if (decoded is string && decoded as string == "#NULL#") {
                    decoded = null;
                }
                if (decoded != null) {
                    // если декодировали ParametersStorage - хук с родителями
                    if (decoded is ParametersStorage) {
                        (decoded as ParametersStorage).m_parent = this;
                    }
                    // метод для обработки декодированного значения
                    PreprocessValue(decoded);
                }
                // Add throws on a duplicate name, but Store never writes duplicates because it
                // writes dictionary keys.
                m_parameters.Add(name, decoded);
            }
        });
    }

    /// <summary>
    /// Предобработчик значения - для обработки кастомного параметра
    /// </summary>
    protected virtual void PreprocessValue(object p_value) {
    }

    protected virtual void AfterRestored(){ }

    /// <summary>
    /// Связывание параметров родитель-потомок
    /// </summary>
    /// <param name="p_other">Потомок</param>
    protected void ConnectChild(ParametersStorage p_other) {
        p_other.m_parent = this;
    }

    /// <summary>
    /// Проверяет наличие параметра
    /// </summary>
    /// <param name="p_param_name">Имя параметра</param>
    /// <returns></returns>
    public bool ContainsParameter(string p_param_name) {
        // Restore always leaves a dictionary in place, so the lookup below cannot see null.
        if (m_parameters == null) Restore();
        return m_parameters.ContainsKey(p_param_name);
    }

    /// <summary>
    /// Параметры
    /// </summary>
    public IEnumerable<KeyValuePair<string, object>> Parameters {
        get {
            if (m_parameters == null) Restore();
            return m_parameters;
        }
    }

}
