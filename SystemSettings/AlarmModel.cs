using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Diagnostics;

namespace SystemSettings
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("wsdl", "4.7.3081.0")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Xml.Serialization.XmlType(Namespace = "http://tempuri.org/")]
    public class AlarmModel
    {
        public string ServiceTag { get; set; }
        public string AlarmGroup { get; set; }
        public string AlarmCode { get; set; }
        public string AlarmMsg { get; set; }
        public string AlarmMsg_EN { get; set; }

    }
}
