/*
 * Fills the About popup with the update notes, the about text and the current version when it is
 * constructed, and closes the popup through a static delegate. GetContent reads two INI values and
 * rewrites their markers into line breaks and indentation. It also calls GetVersionNo, which reads
 * the version from an XML update config. Read failures are shown as a message and exceptions are
 * logged, so construction does not throw on a missing or broken file.
 */
#region using

using System;
using TelteTix.Billards.TYControls;
using Newtonsoft.Json;
using System.IO;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.UpdateClient;
using System.Xml;
using System.Windows;
using TelteTix.Billards.Common.Util;
#endregion

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    /// <summary>
    /// 关于视图的视图模型
    /// </summary>
    public class GuanYuVModel : BaseVModel
    {
        #region 字段

        //版本号
        private string _version;

        //版本更新内容
        private string _updateContent;

        //关于内容
        private string _aboutObnoTo;

        /// <summary>
        /// 关闭当前弹窗委托
        /// </summary>
        public static Action CloseWinAction;
        private RelayCommand _closePopWinCmd;

        #endregion

        #region 构造函数

        public GuanYuVModel()
        {
            // Runs in the constructor, so the properties are set before any binding reads them and
            // the file reads happen on the constructing thread.
            GetContent();
        }

        #endregion

        #region 公共属性
        /// <summary>
        /// 当前版本
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged("Version"); }
        }

        /// <summary>
        /// 更新内容
        /// </summary>
        public string UpdateContent
        {
            get { return _updateContent; }
            set { _updateContent = value; OnPropertyChanged("UpdateContent"); }
        }

        /// <summary>
        /// 关于内容
        /// </summary>
        public string AboutObnoTo
        {
            get { return _aboutObnoTo; }
            set { _aboutObnoTo = value; OnPropertyChanged("AboutObnoTo"); }
        }

        /// <summary>
        /// 关闭视图命令
        /// </summary>
        public RelayCommand ClosePopWinCmd
        {
            get { return _closePopWinCmd ?? (_closePopWinCmd = new RelayCommand(ClosePopWin)); }
        }

        /// <summary>
        /// 关闭当前弹窗的事件
        /// </summary>
        private void ClosePopWin()
        {
            if (CloseWinAction != null)
            {
                // BeginInvoke runs the delegate on a pool thread, so the command returns before
                // the close action runs. With no action set, nothing happens.
                CloseWinAction.BeginInvoke(null, null);
            }
        }

        #endregion

        /// <summary>
        /// 获取版本
        /// </summary>
        private string GetVersionNo()
        {
            string version = "";
            string updateConfigPath = AppDomain.CurrentDomain.BaseDirectory+"UpdateConfig.xml";

            if (File.Exists(updateConfigPath))
            {
                XmlDocument xmlDocument = new XmlDocument();
                // A null resolver stops the load from fetching external resources such as DTDs or
                // entities.
                xmlDocument.XmlResolver = null;
                try
                {
                    xmlDocument.Load(updateConfigPath);
                    // The version is the text of UpdateInfo/CurrentVersion with a V prefix. A
                    // missing node or file leaves the empty string, so the result is never null.
                    XmlNode node = xmlDocument.SelectSingleNode("UpdateInfo/CurrentVersion");
                    if (node != null)
                    {
                        version = "V " + node.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    Messages.ShowMessage(" 读取版本失败！");
                    LogHelper.ErrorLog("GuanYuVModel->GetVersionNo", ex);
                }
            }
            else
            {
                Messages.ShowMessage(" 读取版本失败！");
            }

            return version;
        }

        /// <summary>
        /// 获取关于视图的内容
        /// </summary>
        private void GetContent()
        {
            try
            {
                INIFile ini =new INIFile(AppDomain.CurrentDomain.BaseDirectory+"UpdateFile.ini");
                string updateContent = ini.IniReadValue("UpdateContent", "UpdateContent");
                string tshContent = ini.IniReadValue("AboutObnoTo", "AboutObnoTo");
                // If either INI value comes back null, nothing is shown and no message is given.
                if (updateContent == null || tshContent == null)
                {
                    return;
                }

                var versionNo = GetVersionNo() ?? "1.0.0";

                //获取更新内容
                UpdateContent = updateContent.Replace(";", "\r\n");


                //关于内容
                tshContent = tshContent.Replace("/tab", "       ");
                // Markers are rewritten for display: /tab becomes seven spaces and /p a line
                // break, so a/pb shows as a and b on two lines. In UpdateContent, each semicolon
                // has already become a line break.
                tshContent = tshContent.Replace("/p", "\r\n");
                AboutObnoTo = tshContent;

                //版本号
                Version = "当前版本 " + versionNo;
            }
            catch (Exception ex)
            {
                Messages.ShowMessage(" 读取内容失败！");
                LogHelper.ErrorLog("GuanYuVModel->GetContent", ex);
            }
        }

        /// <summary>
        /// 基类方法，这里无需实现
        /// </summary>
        public override void LoadData()
        {
        }
    }
}
