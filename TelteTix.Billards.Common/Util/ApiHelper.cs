using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// The one client of the cloud platform: posts JSON to the ApiUrl setting and reads a TyResultModel.
    /// </summary>
    public static class ApiHelper
    {
        /// <summary>
        /// Posts data to the platform's method; null when there is no answer (offline).
        /// </summary>
        public static TyResultModel Post(string method, object data, int timeout = 8000)
        {
            if (string.IsNullOrEmpty(CacheData.ApiUrl))
            {
                return null;
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CacheData.ApiUrl.TrimEnd('/') + "/" + method);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Timeout = timeout;
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject<TyResultModel>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("cloud platform: " + method, ex);
                return null;
            }
        }
    }
}
