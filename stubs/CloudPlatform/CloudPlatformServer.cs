// Stand-in for the maker's cloud platform (heartbeat, data sync, process centre, update check, licence
// verification, password reset, invite code, the partner member platform and QR/O2O payment).
// It listens on 127.0.0.1 only and answers plainly: heartbeat ok, upload accepted and counted, download
// with no changes, no commands, no update allowed, no newer version, licence verification refused, password
// reset refused, no invite code, no partner member, member registration accepted, pushed results accepted,
// and every payment unpaid until a "MarkPaid" call marks it paid; a paid one answers the amount created for
// its pay number, or else the sum of the orders uploaded with it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelteTix.Billards.CloudPlatform
{
    /// <summary>
    /// Plain stand-in server of the cloud platform: JSON posted to http://127.0.0.1:port/method, answer {code, msg, data}.
    /// </summary>
    public class CloudPlatformServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, double> _trades = new ConcurrentDictionary<string, double>();
        private readonly ConcurrentDictionary<string, bool> _paid = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, JObject> _uploadedRows = new ConcurrentDictionary<string, JObject>();
        private int _uploaded;

        public static void Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("usage: TelteTix.Billards.CloudPlatform.exe <port>");
                Environment.Exit(2);
                return;
            }
            new CloudPlatformServer(port).Start();
            Console.WriteLine("cloud platform stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public CloudPlatformServer(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                JObject answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), request);
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private JObject Answer(string method, JObject request)
        {
            string payNumber = (string)request["payNumber"] ?? "";
            switch (method)
            {
                case "Heartbeat":
                case "SaveProcessResult":
                case "SaveOrdersResult":
                case "AddTshTeBi":
                case "AddMember":
                    return Result("0", "ok", true);
                case "AsyncUploadLocalList":
                    JArray rows = (JArray)request["rows"] ?? new JArray();
                    foreach (JToken row in rows)
                    {
                        JObject record = JObject.Parse((string)row);
                        _uploadedRows[request["table"] + ":" + record["_id"]] = record;
                    }
                    return Result("0", "ok", Interlocked.Add(ref _uploaded, rows.Count));
                case "AsyncGetUnSyncDataList":
                    return Result("0", "no changes", new JObject { { "tables", new JObject() }, { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") } });
                case "GetProcessCenterData":
                    return Result("0", "no commands", new JArray());
                case "IsAllowUpdate":
                    return Result("0", "no update allowed", false);
                case "GetLatestVersion":
                    return Result("0", "no newer version", new JObject { { "version", request["version"] }, { "isMandatory", false } });
                case "VerificationMerInfo":
                    return Result("1", "授权验证未通过，请联系服务商！", null);
                case "GetUserPassword":
                    return Result("1", "password reset refused", new JObject { { "IsTrue", false }, { "uPsw", "" } });
                case "GetInvitedCode":
                    return Result("0", "no invite code", null);
                case "GetTshUserInfo":
                case "GetUserFromQR":
                    return Result("0", "no partner member", null);
                case "GetTshTeBi":
                    return Result("0", "no coupons", 0);
                case "NewCreate":
                    JObject order = (JObject)request["order"];
                    string tradeNo = (string)order["orderNumber"];
                    _trades[tradeNo] = (double?)order["Amount"] ?? 0;
                    return Result("0", "ok", new JObject { { "O2O_trade_no", tradeNo } });
                case "MarkPaid":
                    _paid[payNumber] = true;
                    return Result("0", "ok", null);
                case "GetOrderStatus":
                    return Result("0", "ok", _paid.ContainsKey(payNumber) ? 1 : 0);
                case "GetOrderPayInfo":
                    double amount;
                    if (!_trades.TryGetValue(payNumber, out amount))
                    {
                        amount = Uploaded(payNumber).Sum(r => (double?)r["AccountsAmounts"] ?? 0);
                    }
                    bool paid = _paid.ContainsKey(payNumber);
                    return Result("0", "ok", new JObject { { "payAmount", paid ? amount : 0 }, { "status", paid ? 1 : 0 }, { "payWay", paid ? 6 : -1 } });
                case "CancelOrder":
                    double removed;
                    return Result("0", "ok", !_paid.ContainsKey(payNumber) && _trades.TryRemove(payNumber, out removed) ? 1 : 0);
                case "GetPayNumSyncStatus":
                    return Result("0", "ok", new JObject { { "IsSynch", Uploaded(payNumber).Any() } });
                default:
                    return Result("404", "unknown method " + method, null);
            }
        }

        /// <summary>
        /// The uploaded rows (the last sent of each) that carry this pay number.
        /// </summary>
        private IEnumerable<JObject> Uploaded(string payNumber)
        {
            return _uploadedRows.Values.Where(r => !string.IsNullOrEmpty(payNumber) && (string)r["PayNumber"] == payNumber);
        }

        private static JObject Result(string code, string msg, object data)
        {
            return new JObject { { "code", code }, { "msg", msg }, { "data", data == null ? JValue.CreateNull() : JToken.FromObject(data) } };
        }
    }
}
