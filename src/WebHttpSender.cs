/*
 * Posts a request's JSON to SERVER_URL from a coroutine on GameMgr and calls the callback exactly
 * once. A network or HTTP error, a status other than 200, unparsable text or JSON that is not an
 * object all give null data, so Ret is 0. The request times out after 10 seconds and is disposed
 * before the callback runs.
 */
using LitJson;
using System;
using System.Collections;
using System.Text;
using UnityEngine.Networking;

public class WebHttpSender
{
    public static string SERVER_URL = "";

    public static void SendNet(WebHttpRequestData request, Action<WebHttpResponseData> callback)
    {
        GameMgr.Instance.StartCoroutine(Send(SERVER_URL, request.ToJson(), callback));
    }

    private static IEnumerator Send(string url, string body, Action<WebHttpResponseData> callback)
    {
        _l.l("SendNet {0} {1}", url, body);
        var buffer = new DownloadHandlerBuffer();
        var req = new UnityWebRequest(url, "POST");
        req.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
        req.downloadHandler = buffer;
        req.SetRequestHeader("Content-Type", "application/json");
        req.timeout = 10;
        yield return req.SendWebRequest();
        JsonData data = null;
        if (!req.isNetworkError && !req.isHttpError && req.responseCode == 200)
        {
            _l.l("SendNet answer {0}", buffer.text);
            try
            {
                data = JsonMapper.ToObject(buffer.text);
            }
            catch (Exception e)
            {
                _l.e(e);
            }
            // Arrays and scalars are rejected because the response getters look fields up by key.
            if (data != null && !data.IsObject)
            {
                data = null;
            }
        }
        else
        {
            _l.w("SendNet failed: " + req.responseCode + " " + req.error);
        }
        req.Dispose();
        callback(new WebHttpResponseData(data));
    }
}
