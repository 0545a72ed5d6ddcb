/*
 * Writes key/value pairs into the appSettings section of the same file that CacheData reads at
 * startup. Both public methods build a dictionary and pass it to Save. Save loads or creates the
 * document, updates or appends add elements, and rewrites the whole file. Writing here does not
 * refresh CacheData properties that were already read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 写主配置文件（CacheData.DefaultConfigPath）的appSettings
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// Serialises load–modify–save within this process, so two callers cannot each load the old
        /// file and overwrite the other's keys.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// 设置appSettings中的键值，没有该键时新增
        /// </summary>
        public static void SetCongfig(string key, string value)
        {
            Save(new Dictionary<string, string> { { key, value } });
        }

        /// <summary>
        /// 记录当前班次（收银员、班次ID、上班时间）
        /// </summary>
        public static void MarkCurTrans(int usId, Guid trId, DateTime onTime)
        {
            // All three keys are written in one save. The time uses 24-hour format to the second,
            // e.g. "2023-05-01 18:30:00".
            Save(new Dictionary<string, string>
            {
                { "CurUsId", usId.ToString() },
                { "CurTrId", trId.ToString() },
                { "CurOnTime", onTime.ToString("yyyy-MM-dd HH:mm:ss") }
            });
        }

        private static void Save(IDictionary<string, string> values)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory + CacheData.DefaultConfigPath;
            lock (SyncRoot)
            {
                XmlDocument doc = new XmlDocument();
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    // With no file, a configuration root is created so that DocumentElement below
                    // is not null.
                    doc.AppendChild(doc.CreateElement("configuration"));
                }
                XmlElement settings = doc.DocumentElement["appSettings"];
                if (settings == null)
                {
                    settings = doc.CreateElement("appSettings");
                    doc.DocumentElement.AppendChild(settings);
                }
                foreach (KeyValuePair<string, string> pair in values)
                {
                    XmlElement item = null;
                    // Linear search for the first add element with this key. Any later duplicates
                    // are left as they are.
                    foreach (XmlNode node in settings.ChildNodes)
                    {
                        XmlElement element = node as XmlElement;
                        if (element != null && element.Name == "add" && element.GetAttribute("key") == pair.Key)
                        {
                            item = element;
                            break;
                        }
                    }
                    if (item == null)
                    {
                        item = doc.CreateElement("add");
                        item.SetAttribute("key", pair.Key);
                        settings.AppendChild(item);
                    }
                    // A null value is stored as an empty string, which CacheData later reads back
                    // as "".
                    item.SetAttribute("value", pair.Value ?? string.Empty);
                }
                doc.Save(path);
            }
        }
    }
}
