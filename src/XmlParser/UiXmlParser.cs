/*
 * Reads App elements from a UI settings XML file into an AppInfo. The constructor loads path/name,
 * and load errors reach the caller. It then maps each recognised child's text to 0 or 1, and
 * errors during mapping are written to the console. If there are several App elements, later
 * values overwrite earlier ones.
 */
using System;
using System.Xml;
using System.IO;

namespace XmlParser
{
    internal class UiXmlParser
    {
        private string _xmlfilePath { get; set; }
        private string _name { get; set; }
        private XmlDocument _xml { get; set; }

        /// <summary>
        /// Filled in place by NodesParser; GetAppInfo returns this same instance.
        /// </summary>
        private AppInfo appInfo = new AppInfo();

        public UiXmlParser(string name, string path)
        {
            this._xmlfilePath = Path.Combine(path, name);
            this._xml = new XmlDocument();
            _xml.Load(_xmlfilePath);
            NodesParser(_xml.SelectNodes("//App"));
        }

        public AppInfo GetAppInfo() => appInfo;

        private void NodesParser(XmlNodeList nodes)
        {
            try {
                if (nodes.Count != 0)
                {
                    foreach (XmlNode node in nodes)
                    {
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            switch (childNode.Name)
                            {
                                case "GuiLayoutType":
                                    // Upper-cased first, so std, Std and STD all match.
                                    appInfo.GuiLayoutType = GetGuiLayoutType(childNode.InnerText.ToUpper());
                                    break;

                                case "ShowCompomentType":
                                    appInfo.ShowCompomentType = GetShowCompomentType(childNode.InnerText.ToUpper());
                                    break;                                   
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }            
        }

        /// <summary>
        /// Maps "0" or STD to 0 and "1" or KST to 1. Any other text, including empty, also gives 0,
        /// the same as STD.
        /// </summary>
        private int GetGuiLayoutType(string content)
        {
            var type = 0;

            switch (content)
            {
                case "0":
                case "STD":
                    type = 0;
                    break;

                case "1":
                case "KST":
                    type = 1;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Maps "0" or MODELNAME to 0 and "1" or SHOWNAME to 1; unrecognised text falls back to 0.
        /// </summary>
        private int GetShowCompomentType(string content)
        {
            var type = 0;

            switch (content)
            {
                case "0":
                case "MODELNAME":
                    type = 0;
                    break;

                case "1":
                case "SHOWNAME":
                    type = 1;
                    break;
            }

            return type;
        }
    }
}
