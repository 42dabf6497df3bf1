/*
 * Collects request fields by key, a repeated key keeping its last value; ToJson copies them, sets
 * action from Action, overriding any added action field, and serialises the map with LitJson.
 */
using LitJson;
using System.Collections.Generic;

public class WebHttpRequestData
{
    public string Action { get; set; }
    private Dictionary<string, object> datas = new Dictionary<string, object>();

    public void Add(string key, object value)
    {
        datas[key] = value;
    }

    public string ToJson()
    {
        var map = new Dictionary<string, object>(datas);
        map["action"] = Action;
        return JsonMapper.ToJson(map);
    }
}
