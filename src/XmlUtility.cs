/*
 * Stores the Bluetooth devices this program has connected to in data.xml beside the executable, as
 * Device elements holding Name then Address under a Devices root. InitializeConfig loads the file
 * into DevicesRecord, keyed by address. AddCurrentRecord collects the connections made in this
 * session, and SaveDevices merges both and rewrites the file. File reads and writes take one
 * static lock, and both methods reuse a single static XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace BluetoothManager
{
    /// <summary>
    /// XML操作类
    /// </summary>
    public class XmlUtility
    {
        /// <summary>
        /// 磁盘文件访问
        /// </summary>
        private static object mutex = new object();
        private static XmlDocument xmlDoc = new XmlDocument();
        /// <summary>
        /// Stored beside the executable, derived from the assembly location.
        /// </summary>
        private static string fileName =
            System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\data.xml";
        /// <summary>
        /// Empty root used to create the file or to reset it.
        /// </summary>
        private const string iniXml = "<Devices>\r\n                                        </Devices>";
        /// <summary>
        /// Maps address to name for the devices loaded from the file. Entries removed here before
        /// SaveDevices are left out of the rewritten file.
        /// </summary>
        private static Dictionary<string, string> devicesRecord = new Dictionary<string, string>();

        public static Dictionary<string, string> DevicesRecord
        {
            get { return XmlUtility.devicesRecord; }
            set { XmlUtility.devicesRecord = value; }
        }
        /// <summary>
        /// 当次访问蓝牙设备
        /// </summary>
        private static Dictionary<string, string> CurrentRecord = new Dictionary<string, string>();
        private XmlUtility()
        {
            if (!System.IO.File.Exists(fileName))
            {
                System.IO.File.Create(fileName);
            }
        }
        /// <summary>
        /// 读取已保存的蓝牙设备记录
        /// </summary>
        public static void InitializeConfig()
        {

            lock (mutex)
            {
                try
                {
                    if (!System.IO.File.Exists(fileName))
                    {

                        xmlDoc.LoadXml(iniXml);
                        xmlDoc.Save(fileName);

                    }
                    xmlDoc.Load(fileName);
                    DevicesRecord.Clear();
                    XmlNode xn = xmlDoc.DocumentElement;
                    foreach (XmlNode xnf in xn.ChildNodes)
                    {
                        // Each Device node must list Name first and Address second, the order
                        // SaveDevices writes. A duplicate address or a node with fewer than two
                        // children throws into the catch.
                        DevicesRecord.Add(xnf.ChildNodes[1].InnerText, xnf.ChildNodes[0].InnerText);
                    }
                }
                catch (Exception ex)
                {
                    // Any load failure replaces the file with an empty root. Entries added to
                    // DevicesRecord before the failure are kept.
                    System.IO.File.Delete(fileName);
                    xmlDoc.LoadXml(iniXml);
                    xmlDoc.Save(fileName);
                }
            }

        }


        public static void SaveDevices()
        {
            lock (mutex)
            {
                try
                {
                    // Nothing is written when no device was connected in this session.
                    if (null != CurrentRecord && CurrentRecord.Count > 0)
                    {
                        // The file is rebuilt from the saved records still listed (a deleted device
                        // is gone from them) and this session's records.
                        Dictionary<string, string> records = new Dictionary<string, string>(DevicesRecord);
                        // A session record overrides a saved name for the same address. Saved A→P1
                        // plus session A→P2 and B→Q gives a file with A→P2 and B→Q.
                        foreach (KeyValuePair<string, string> kvp in CurrentRecord)
                            records[kvp.Key] = kvp.Value;
                        System.IO.File.Delete(fileName);
                        xmlDoc.LoadXml(iniXml);
                        xmlDoc.Save(fileName);


                        // Reloading the freshly reset file makes the shared document start from
                        // the empty root before the merged records are appended.
                        xmlDoc.Load(fileName);
                        XmlNode xn = xmlDoc.DocumentElement;
                        foreach (KeyValuePair<string, string> kvp in records)
                        {
                            XmlElement xe3 = xmlDoc.CreateElement("Device");
                            XmlElement xe1 = xmlDoc.CreateElement("Name");
                            XmlElement xe2 = xmlDoc.CreateElement("Address");
                            xe1.InnerText = kvp.Value;
                            xe2.InnerText = kvp.Key;
                            xe3.AppendChild(xe1);
                            xe3.AppendChild(xe2);
                            xn.AppendChild(xe3);
                        }
                        xmlDoc.Save(fileName);
                    }
                }
                catch(Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// 添加当前连接到集合中
        /// </summary>
        /// <param name="bluetoothName"></param>
        /// <param name="bluetoothAddress"></param>
        public static void AddCurrentRecord(string bluetoothName, string bluetoothAddress)
        {
            try
            {
                // The first name seen for an address is kept; later calls with the same address
                // change nothing.
                if (null != CurrentRecord && !CurrentRecord.ContainsKey(bluetoothAddress))
                {
                    CurrentRecord.Add(bluetoothAddress, bluetoothName);
                }
            }
            catch
            { }
        }
    }
}
