using System.Collections.Generic;

/*
    Формат текстового пакета:

    %%text <параметры>
    ...
    ...
    ...
    %%text <параметры>
    ...
    ...
    ...
    %%text <параметры>
    ...
    ...
    ...
    ...

    Параметры имеют вид в виде пар наименование=значение. Разделяются точкой с запятой.
    
    Параметры указываются перед текстом.
    packline - true или false - упаковывать строки или нет.

// Пример текстового пакета:

%%text packline=true;name=[Test1 - 1];langs=[1033,1049,1051]

Название будет одно.
Автор - один.
Год 2009.

%%text name=[Test1 - 2];langs=[1033,1049,1051]

Название будет два.
Автор - два.
Год 2010.

%%text name=[Test1 - 3];langs=[1033,1049]

Название будет три.
Автор - три.
Год 2011.
*/

class TextSource_FromTagText : ITextOptions, ITextSource
{
    // Хранилище текстов [Имя, Текст]
    private Dictionary<string, string> m_text = new Dictionary<string,string>();

    // Хранилище параметров для каждого текста [Имя, Параметры]
    private Dictionary<string, Dictionary<string, string>> m_text_options = 
        new Dictionary< string, Dictionary<string,string> > ();
    
    // Текущее имя строки
    private string m_current_line_name = string.Empty;

    // Значение текущей строки
    private string m_current_line_value = string.Empty;

    /// <summary>
    /// Parses the whole package once; names and options are fixed after construction.
    /// </summary>
    public TextSource_FromTagText(string p_text)
    {
        ParseText(p_text);
    }

    /// <summary>
    /// An unknown name yields an empty string, not null.
    /// </summary>
    public string GetText(string p_text_name)
    {
        string result = string.Empty;

        if (m_text.TryGetValue(p_text_name, out result) == false)
        {
            result = string.Empty;
        }

        return result;
    }

    /// <summary>
    /// An unknown name yields null; callers must check before reading options.
    /// </summary>
    public Dictionary<string, string> GetTextOptions(string p_text_name)
    {
        Dictionary<string, string> result = null;

        if (m_text_options.TryGetValue(p_text_name, out result) == false)
        {
            result = null;
        }

        return result;

    }

    char[] line_breaks = new char[] { '\n', '\r' };
    
    private bool ParseText(string p_text) 
    {
        int offset = 0;
        string line = string.Empty;
        const string text_tag = "%%text";

        // A line that is exactly empty stops parsing, so text after a blank line with no line
        // break is lost; lines from NextLine keep their '\n', so an ordinary blank line is "\n"
        // and parsing continues.
        while ((line = NextLine(p_text, ref offset)) != string.Empty)
        {
            // Это комментарий?
            if (line[0] == '#')
            {
                // A '#' line is skipped anywhere, including inside a text body.
                continue;
            }

            // Мы нашли маркер начало нового текста? 
            if (line.Length > text_tag.Length)
            {
                // Only lines longer than the tag count, so a bare "%%text" with no options is
                // treated as body text.
                string marker = line.Substring( 0, text_tag.Length );

                // Да, нашли маркер.
                if ( marker == text_tag )
                {
                    // Добавляем предыдущую строку в хранилище; text before the first header
                    // belongs to no text and is dropped.
                    if (m_text_options.Count > 0)
                    {
                        // Trailing line breaks are dropped from each stored text; Add throws if
                        // two texts share a name.
                        m_current_line_value = m_current_line_value.TrimEnd(line_breaks);
                        m_text.Add(m_current_line_name, m_current_line_value);
                    }

                    // Очищаем данные по текущей строке.
                    m_current_line_value = string.Empty;

                    // Оставляем только параметры/опции для текущей строки
                    string text_opt = line.Substring(text_tag.Length, line.Length - text_tag.Length).TrimEnd(line_breaks);
                    // Options are parsed before the entry is added, so m_current_line_name and
                    // m_current_options here belong to the new text; a text without name= is
                    // stored under an empty name.
                    text_opt = text_opt.TrimStart(new char[] { ' ' });

                    // Парсим опции текущей строки. После вызова в переменой m_current_options 
                    // будут лежать опции текущей строки, а m_current_line_name - имя метки 
                    // которой присвоим строке.
                    ParseTextOpt(text_opt);

                    // Добавляем   
                    m_text_options.Add(m_current_line_name, m_current_options);

                    // Больше ничего делать не надо.                                         
                    continue;
                }
            }

            // Копируем строку
            string ln = m_current_pack_line ? 
                line.TrimEnd(new char[] { '\r','\n' }) : 
                line;
            
            // Without packline the line keeps its '\n', so lines stay separated; with
            // packline=true they are joined with no separator.
            m_current_line_value = m_current_line_value + ln;
        }
        
        // Если хвост остался то его надо добавить тоже.        
        m_text.Add(m_current_line_name, m_current_line_value.TrimEnd(new char[]{'\r', '\n'}));

        return true;
    }

    /// <summary>
    /// Returns the line including its '\n', or the remaining tail; at the end of text it returns an
    /// empty string, which ends the loop in ParseText.
    /// </summary>
    private static string NextLine(string p_text, ref int p_offset)
    {
        int next_position = p_text.IndexOf('\n', p_offset);

        string result = string.Empty;

        // return dummy
        if (next_position == -1)
        {
            result = p_text.Substring(p_offset, p_text.Length - p_offset);
            p_offset = p_text.Length;
        }
        else // return out
        {
            int length = next_position - p_offset;
            result = p_text.Substring(p_offset, length + 1);
            
            // Прыжок за концевик строки
            p_offset = next_position + 1;
        }

        return result;
    }

    // Текущие параметры
    private bool m_current_pack_line = false;

    Dictionary<string, string> m_current_options;
    
    /// <summary>
    /// Resets packline and name for every text, so they are never inherited from the previous one.
    /// </summary>
    private void ParseTextOpt(string p_opt)
    {
        m_current_pack_line = false;     
        m_current_line_name = string.Empty;

        m_current_options = new Dictionary<string, string>();

        // Values may not contain ';' or '='; a pair that splits into other than two parts is
        // skipped.
        string[] opts = p_opt.Split(new char[] { ';' });

        foreach (string opt in opts)
        {
            if (string.IsNullOrEmpty(opt))
            {
                continue;
            }

            string[] option = opt.Split(new char[] { '=' });

            if (option.Length != 2)
            {
                continue;
            }

            string key = option[0].TrimEnd( new char[] { '\r','\n',' ' } ).TrimStart( new char[]{' '} );
            string value = option[1].TrimEnd(new char[] { '\r', '\n', ' ' }).TrimStart(new char[] { ' ' });


            // A key repeated within one header throws here.
            m_current_options.Add(key,value);

            // Разбираем параметры которые нам нужны о которых мы знаем. А остальные то что прислали мы 
            // перенесем в огромный словарь.
            switch (key)
            {
                case "name":
                    m_current_line_name = value;
                    break;
                case "packline":
                    m_current_pack_line = value == "true";
                    break;
            }
        }
    }
}
