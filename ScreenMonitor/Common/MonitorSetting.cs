/*
 * Loads scale-monitoring settings from ScaleSetting.xml in the application base directory into two
 * shared static objects, and defines the models they are filled into. The static constructor
 * creates both holders and then runs the two loaders. Each loader opens the same file on its own.
 * One reads MonitorScalesF elements into a MonitorScaleFModel holding a list of MonitorScaleModel;
 * the other reads ScreenScales elements into a ScreenScalesModel holding a list of
 * ScreenScalesMQTT. All attribute reads go through one helper that turns a missing attribute into
 * an empty string, and a loading error is logged, keeping whatever was filled before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ScreenMonitor.Common
{
    /// <summary>
    /// Holder for the MonitorScalesF element: the flag and count are kept as raw attribute strings,
    /// and monitorScales gets one entry per child node of that element.
    /// </summary>
    public class MonitorScaleFModel
    {
        /// <summary>
        /// 是否开启 true false (默认false)
        /// </summary>
        public string show { get; set; }

        /// <summary>
        /// 配置集合数量
        /// </summary>
        public string num { get; set; }

        public List<MonitorScaleModel> monitorScales { get; set; }


    }
    /// <summary>
    /// One scale entry read from a child of MonitorScalesF; the properties filled by
    /// GetMScaleSetting hold the attribute text as written, or an empty string when the attribute
    /// is absent.
    /// </summary>
    public class MonitorScaleModel
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public string show { get; set; }

        /// <summary>
        /// 屏幕显示的电子秤对应的PLc编号(r0-r9,C,T,A0-A5)
        /// 多个以逗号加空格隔开 
        /// 如果开启就必须要配编号 多个
        /// </summary>
        public string lineNo { get; set; }

        /// <summary>
        /// 是否开启主机秤 true false(默认false)
        /// </summary>
        public string mainShow { get; set; }

        /// <summary>
        /// 是否开启胶料秤 true false(默认false)
        /// </summary>
        public string rubberShow { get; set; }

        /// <summary>
        /// 是否开启小料秤
        /// </summary>
        public string mixerShow { get; set; }

        /// <summary>
        /// 是否开启 tab料秤 true false(默认false)
        /// </summary>
        public string tabShow { get; set; }

        /// <summary>
        /// 秤种类
        /// </summary>
        public char[] scaleType { get; set; }

        /// <summary>
        /// Parsed form of the scaleType attribute: one four-element string array per
        /// comma-separated entry; stays null when the attribute is missing or empty.
        /// </summary>
        public string[][] scaleTypes { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string pwd { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string uid { get; set; }

        /// <summary>
        /// 主题监听(订阅)
        /// </summary>
        public string SubTopic { get; set; }

        /// <summary>
        /// 格式
        /// </summary>
        public string format { get; set; }


        public string name { get; set; }
    }
    /// <summary>
    /// The fields are assigned before any loading starts, so they are non-null even when the file
    /// cannot be read.
    /// </summary>
    public static class MonitorSetting
    {
        /// <summary>
        /// 秤监控设置
        /// </summary>
        public static MonitorScaleFModel monitorScaleF;

        /// <summary>
        /// 屏幕上秤显示列对应的几台MQTT信息
        /// </summary>
        public static ScreenScalesModel screenScales;


        /// <summary>
        /// Runs once, before the first use of MonitorSetting; the tab loader runs before the screen
        /// loader, and a failure in one does not stop the other because each catches its own
        /// exceptions.
        /// </summary>
        static MonitorSetting()
        {
            monitorScaleF = new MonitorScaleFModel();

            screenScales = new ScreenScalesModel();

            GetTabScalesFSettingXml();

            GetMainScalesSettingXml();

        }

        public static void GetTabScalesFSettingXml()
        {
            try
            {
                //初始化XML文档(空文档)
                XmlDocument doc = new XmlDocument();

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;//这个设置我们用到，配置文件中的注释可以不用到，
                // The using covers only the Load call below, so the reader is disposed as soon as
                // the document is in memory.
                using (XmlReader reader = XmlReader.Create(AppDomain.CurrentDomain.BaseDirectory + "\\ScaleSetting.xml", settings))

                //文档加载
                doc.Load(reader);

                //获取根元素节点
                XmlElement root = doc.DocumentElement;
                //获取所有配置节点
                XmlNodeList xmlNodeList = root.GetElementsByTagName("MonitorScalesF");
                //遍历节点
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    // A missing attribute yields an empty string, so ToUpper never sees null here.
                    monitorScaleF.show = GetXmlValue(xmlNode, "show").ToUpper();
                    monitorScaleF.num = GetXmlValue(xmlNode, "num");

                    monitorScaleF.monitorScales = new List<MonitorScaleModel>();

                    XmlNodeList childXmlList = xmlNode.ChildNodes;

                    // Comments were dropped by the reader settings; each remaining child node
                    // becomes one MonitorScaleModel, in document order.
                    foreach (XmlNode scaleNode in childXmlList)
                    {
                        MonitorScaleModel monitorScaleModel = GetMScaleSetting(scaleNode);
                        monitorScaleF.monitorScales.Add(monitorScaleModel);
                    }


                }
            }
            catch (Exception ex)
            {

                // A missing file, bad XML, a non-numeric port or a malformed scaleType all end up
                // here; the error is logged and monitorScaleF keeps what was read up to that
                // point.
                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }


        /// <summary>
        /// Same load pattern as GetTabScalesFSettingXml but for ScreenScales elements, building one
        /// ScreenScalesMQTT per child node and replacing the list on each matching element.
        /// </summary>
        public static void GetMainScalesSettingXml()
        {
            try
            {
                //初始化XML文档(空文档)
                XmlDocument doc = new XmlDocument();

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;//这个设置我们用到，配置文件中的注释可以不用到，
                using (XmlReader reader = XmlReader.Create(AppDomain.CurrentDomain.BaseDirectory + "\\ScaleSetting.xml", settings))

                //文档加载
                doc.Load(reader);

                //获取根元素节点
                XmlElement root = doc.DocumentElement;
                //获取所有配置节点
                XmlNodeList xmlNodeList = root.GetElementsByTagName("ScreenScales");
                //遍历节点
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    screenScales.show = GetXmlValue(xmlNode, "show").ToUpper();
                    screenScales.num = GetXmlValue(xmlNode, "num");
                    screenScales.scalesMQTTList = new List<ScreenScalesMQTT>();
                    XmlNodeList childXmlList = xmlNode.ChildNodes;

                    foreach (XmlNode scaleNode in childXmlList)
                    {
                        ScreenScalesMQTT screenScalesMQTTModel = new ScreenScalesMQTT();
                        screenScalesMQTTModel.line = GetXmlValue(scaleNode, "line");
                        screenScalesMQTTModel.IP = GetXmlValue(scaleNode, "IP");
                        // The port is parsed only when present, so an absent port leaves 0; a
                        // non-numeric value makes Convert.ToInt32 throw, which ends the whole load
                        // through the catch below.
                        if (GetXmlValue(scaleNode, "port") != string.Empty)
                            screenScalesMQTTModel.port = Convert.ToInt32(GetXmlValue(scaleNode, "port"));
                        screenScalesMQTTModel.pwd = GetXmlValue(scaleNode, "pwd");
                        screenScalesMQTTModel.uid = GetXmlValue(scaleNode, "uid");
                        screenScalesMQTTModel.SubTopic = GetXmlValue(scaleNode, "SubTopic");
                        screenScalesMQTTModel.format = GetXmlValue(scaleNode, "format");
                        screenScales.scalesMQTTList.Add(screenScalesMQTTModel);
                    }


                }
            }
            catch (Exception ex)
            {

                global::Common.Log.GetIns().WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns the named attribute's value, or an empty string when the node has no such
        /// attribute, so callers never receive null for a missing setting.
        /// </summary>
        private static string GetXmlValue(XmlNode xmlNode, string pName)
        {
            if (xmlNode.Attributes.GetNamedItem(pName) != null)
                return xmlNode.Attributes[pName].Value;
            else
                return string.Empty;
        }

        /// <summary>
        /// Copies the attributes of one scale node into a new model; show, scaleType and name are
        /// not read here and keep their defaults.
        /// </summary>
        private static MonitorScaleModel GetMScaleSetting(XmlNode scaleNode)
        {
            MonitorScaleModel monitorScaleModel = new MonitorScaleModel();
            monitorScaleModel.lineNo = GetXmlValue(scaleNode, "lineNo");
            monitorScaleModel.mainShow = GetXmlValue(scaleNode, "mainShow");
            monitorScaleModel.rubberShow = GetXmlValue(scaleNode, "rubberShow");
            monitorScaleModel.mixerShow = GetXmlValue(scaleNode, "mixerShow");
            monitorScaleModel.tabShow = GetXmlValue(scaleNode, "tabShow");

            var scaleTypes = GetXmlValue(scaleNode, "scaleType");
            if (!string.IsNullOrEmpty(scaleTypes))
            {
                // Example: "a:b:c:d,e:f:g:h" gives [[a,b,c,d],[e,f,g,h]]. Each entry needs at
                // least four colon-separated parts and extra parts are ignored; an entry with
                // fewer throws IndexOutOfRangeException, which the calling loader logs.
                monitorScaleModel.scaleTypes = scaleTypes.Split(',').Select(x => new string[] { x.Split(':')[0], x.Split(':')[1], x.Split(':')[2], x.Split(':')[3] }).ToArray();
            }


            monitorScaleModel.IP = GetXmlValue(scaleNode, "IP");
            // Same port rule as the screen loader: absent leaves 0, non-numeric throws.
            if (GetXmlValue(scaleNode, "port") != string.Empty)
                monitorScaleModel.port = Convert.ToInt32(GetXmlValue(scaleNode, "port"));
            monitorScaleModel.pwd = GetXmlValue(scaleNode, "pwd");
            monitorScaleModel.uid = GetXmlValue(scaleNode, "uid");
            monitorScaleModel.SubTopic = GetXmlValue(scaleNode, "SubTopic");
            monitorScaleModel.format = GetXmlValue(scaleNode, "format");

            return monitorScaleModel;
        }
    }


    /// <summary>
    /// Holder for the ScreenScales element; the loader stores show uppercased and num as raw text.
    /// </summary>
    public class ScreenScalesModel
    {
        /// <summary>
        /// 是否开启屏幕自定义秤配置
        /// </summary>
        public string show { get; set; }

        /// <summary>
        /// 设置的屏幕上自定义秤配置的个数
        /// </summary>
        public string num { get; set; }

        /// <summary>
        /// 屏幕集合对应的 MQTT订阅信息
        /// </summary>
        public List<ScreenScalesMQTT> scalesMQTTList { get; set; }
    }

    /// <summary>
    /// MQTT connection details and display column for one child of ScreenScales; port is 0 when the
    /// attribute is absent.
    /// </summary>
    public class ScreenScalesMQTT
    {
        /// <summary>
        /// 对应的哪一列显示
        /// </summary>
        public string line { get; set; }


        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string pwd { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string uid { get; set; }

        /// <summary>
        /// 主题监听(订阅)
        /// </summary>
        public string SubTopic { get; set; }

        /// <summary>
        /// 格式
        /// </summary>
        public string format { get; set; }

    }
}
