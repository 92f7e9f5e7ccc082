using System.Collections;
using LitJson;

/// <summary>
/// The JsonData members the code uses beside the library's own.
/// </summary>
public static class JsonDataExtensions
{
    extension(JsonData data)
    {
        // The text of a string node; other values as text; null for objects and arrays.
        public string AsString
        {
            get
            {
                if (data.IsString)
                {
                    return (string)data;
                }
                return data.IsObject || data.IsArray ? null : data.ToString();
            }
        }

        public bool ContainKey(string key)
        {
            return data.IsObject && ((IDictionary)data).Contains(key);
        }
    }
}
