/*
 * Serializes an ordered list of work items, plus run bookkeeping, to and from XML. Current and
 * Previous are not cached: each get deserializes its file afresh and each set overwrites it. A
 * change to an object returned by a get therefore stays in memory until it is assigned back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Ixtelin.RzCommon
{
    public enum UpdaterOverallResult
    {
        UR_NotRun,
        UR_Success,
        UR_Failed
    }

    /// <summary>
    /// The root of a bundle's Manifest.xml, and of the update lists kept after an install.
    /// </summary>
    public class UpdaterWorkList
    {
        /// <summary>
        /// Starts empty rather than null so Add works on a new list. CallerToReloadArguments has no
        /// such default and stays null unless set or read from XML.
        /// </summary>
        public List<UpdaterWorkItem> WorkList { get; set; } = new List<UpdaterWorkItem>();
        public string CallerToReload { get; set; }
        public List<string> CallerToReloadArguments { get; set; }
        public UpdaterOverallResult UpdateResult { get; set; }
        public int UpdatesCompleted { get; set; }
        public int UpdatesRequired { get; set; }
        public string LastServerCheckIPAddress { get; set; }
        public DateTime LastServerCheckTime { get; set; }

        public void Add(UpdaterWorkItem workItem)
        {
            WorkList.Add(workItem);
        }

        /// <summary>
        /// Returns null when the file can't be read as that type.
        /// </summary>
        public static object LoadFromFile(Type type, string path)
        {
            // Every failure ends in null, from a missing file to malformed XML, so callers can't
            // tell the failures apart.
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static UpdaterWorkList Current
        {
            get
            {
                // The as cast also turns a file whose root is some other type into null.
                return LoadFromFile(typeof(UpdaterWorkList), StatePath("Current")) as UpdaterWorkList;
            }
            set
            {
                SaveToFile(value, StatePath("Current"));
            }
        }

        public static UpdaterWorkList Previous
        {
            get
            {
                return LoadFromFile(typeof(UpdaterWorkList), StatePath("Previous")) as UpdaterWorkList;
            }
            set
            {
                SaveToFile(value, StatePath("Previous"));
            }
        }

        static string StatePath(string state)
        {
            // The path is always under the Synapse folder of ApplicationData, whatever project is
            // running. For "Current" the file is UpdaterWorkList.Current.xml.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ixtelin", "Synapse", "Updates", "UpdaterWorkList." + state + ".xml");
        }

        static void SaveToFile(UpdaterWorkList workList, string path)
        {
            // Creates the Updates folder on the first save; File.Create then replaces any earlier
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(UpdaterWorkList)).Serialize(stream, workList);
            }
        }
    }
}
