/*
 * Reads and writes string values in a remote key-value store with synchronous HTTP calls, each
 * authorised with the signed-in account's bearer token. Both methods return false without sending
 * anything when no token is set. They turn any exception, whether a network failure, an error
 * status or unreadable JSON, into a logged message and a false result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using BrabeMex.Startup;

public class NexusKVStore : MonoBehaviour
{
    public bool SetKV(string key, string value)
    {
        if (string.IsNullOrEmpty(VXRAccount.Instance.apiKey.token))
        {
            return false;
        }
        
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"{NorveVikLinks.NexusApiUrl}/kvstore/{key}");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Headers.Add("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
            
            
            // The body is {"value": ...}, encoded as UTF-8.
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { value }));
            using (var stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            // The reply body is read and discarded; GetResponse throws on an error status, so
            // reaching the return means the write was accepted.
            using (var reader = new System.IO.StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
            {
                reader.ReadToEnd();
            }
            return true;
   
        }
        catch (Exception ex)
        {
            Debug.Log($"Error: {ex.Message}\n");
        }
        return false;
    }
    public bool GetKV(string key, out string value)
    {
        // Set first so the out value is empty on every false path, the early return and the catch
        // included.
        value = "";
        if (string.IsNullOrEmpty(VXRAccount.Instance.apiKey.token))
        {
            return false;
        }
        
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"{NorveVikLinks.NexusApiUrl}/kvstore/{key}");
            httpWebRequest.Method = "GET";
            httpWebRequest.Headers.Add("Authorization", "Bearer " + VXRAccount.Instance.apiKey.token);
            
            // Get the response
            var webResponse = httpWebRequest.GetResponse();
            var responseContent = "";
            using (var reader = new System.IO.StreamReader(webResponse.GetResponseStream()))
            {
                responseContent = reader.ReadToEnd();
            }
            
            // Parse the JSON response
            var json = JObject.Parse(responseContent);
            // A missing "value" property yields null here, so ToString throws and the method
            // returns false; a string value comes back as its raw text.
            value = json["value"].ToString();
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error fetching value for key '{key}' from KVStore: {ex.Message}");
        }
        
        return false;
    }
}
