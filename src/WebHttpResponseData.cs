/*
 * Wraps a parsed JSON object for reading with defaults. Ret is 1 when data was given and 0 for
 * null, which WebHttpSender passes on any failure. Missing keys give null, 0, an empty string or
 * an empty list; GetI and GetS convert through _c, so a string "7" reads as 7, and GetList is also
 * empty for non-arrays.
 */
using LitJson;
using System.Collections.Generic;

public class WebHttpResponseData
{
    public int Ret { get; private set; }
    private JsonData data;

    public WebHttpResponseData(JsonData data)
    {
        this.data = data;
        Ret = data == null ? 0 : 1;
    }

    public bool ContainsKey(string key)
    {
        return data != null && data.ContainsKey(key);
    }

    public JsonData Get(string key)
    {
        return ContainsKey(key) ? data[key] : null;
    }

    public int GetI(string key)
    {
        return ContainsKey(key) ? _c.ToInt(data[key]) : 0;
    }

    public string GetS(string key)
    {
        return ContainsKey(key) ? _c.ToStr(data[key]) : "";
    }

    public List<JsonData> GetList(string key)
    {
        var list = new List<JsonData>();
        JsonData arr = Get(key);
        if (arr != null && arr.IsArray)
        {
            for (int i = 0; i < arr.Count; i++)
            {
                list.Add(arr[i]);
            }
        }
        return list;
    }
}
