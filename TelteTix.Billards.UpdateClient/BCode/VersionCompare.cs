using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.UpdateClient.BCode
{
    /// <summary>
    /// Compares the installed version (UpdateConfig.xml, UpdateInfo/CurrentVersion) with the latest one
    /// the platform offers.
    /// </summary>
    public class VersionCompare
    {
        private static readonly VersionCompare _instance = new VersionCompare();

        private VersionCompare()
        {
        }

        public static VersionCompare Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True when the platform offers a version newer than the installed one; false when either
        /// version is unknown.
        /// </summary>
        public bool HasNewVersion()
        {
            Version current;
            Version latest;
            if (!Version.TryParse(GetCurrentVersion(), out current) || !Version.TryParse(GetLatestVersion(current.ToString()), out latest))
            {
                return false;
            }
            return latest > current;
        }

        /// <summary>
        /// The installed version, or null when UpdateConfig.xml or its node is missing.
        /// </summary>
        private static string GetCurrentVersion()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + "UpdateConfig.xml";
            if (!File.Exists(path))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(path);
            XmlNode node = document.SelectSingleNode("UpdateInfo/CurrentVersion");
            return node == null ? null : node.InnerText.Trim();
        }

        /// <summary>
        /// The latest version on the platform (null when offline); sets AppGlobalPool.IsMandatoryUpdate.
        /// </summary>
        private static string GetLatestVersion(string current)
        {
            TyResultModel result = ApiHelper.Post("GetLatestVersion", new { merId = CacheData.MerID, version = current });
            JObject data = result != null && result.code == "0" ? result.data as JObject : null;
            if (data == null)
            {
                return null;
            }
            AppGlobalPool.IsMandatoryUpdate = (bool?)data["isMandatory"] ?? false;
            return (string)data["version"];
        }
    }
}
