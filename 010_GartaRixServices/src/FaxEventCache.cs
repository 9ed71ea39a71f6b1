/*
 * Keeps a list of send-job records in memory and reads or writes the whole list as XML in one
 * fixed file. The constructor only works out the path and creates the folder, so nothing is read
 * until Load is called. Load replaces the list with the file's contents. Save overwrites the file
 * with the current list. Errors are swallowed: Save does nothing visible on failure, and Load
 * returns false and leaves an empty list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GartaRix.Services
{
    /// <summary>
    /// Persists in-flight send jobs as XML in gartarix.cache under the common application data
    /// folder, so they survive a restart.
    /// </summary>
    public class FaxEventCache
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FaxEventCache));

        private string _cacheFile;
        private List<FaxEventCacheItem> _cache = new List<FaxEventCacheItem>();

        public int Count { get { return _cache.Count; } }
        /// <summary>
        /// Returns the live list, not a copy, so callers that change it change the cache. A
        /// reference taken before Load goes stale, because Load assigns a new list.
        /// </summary>
        public List<FaxEventCacheItem> Items { get { return _cache; } }

        //-----

        /// <summary>
        /// Constructor
        /// </summary>
        public FaxEventCache()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "gartaRix");

            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }

            // The path is fixed, so every instance reads and writes the same file, and the last
            // Save from any instance wins.
            _cacheFile = Path.Combine(folder, "gartarix.cache");
        }

        public void Add(FaxEventCacheItem item)
        {
            try {
                _cache.Add(item);
            }
            catch {
            }
        }
        
        public void Clear()
        {
            try {
                _cache.Clear();
            }
            catch {
            }
        }

        /// <summary>
        /// Removes items whose StartTime is strictly before now minus olderThan and returns how
        /// many went. With olderThan of 2 hours at 12:00, the limit is 10:00: an item from 09:59 is
        /// removed and one from 10:00 is kept. The index only advances when an item is kept, so the
        /// item that shifts into a freed slot is still checked.
        /// </summary>
        public int ClearItems(TimeSpan olderThan)
        {
            DateTime limit = DateTime.Now - olderThan;
            int count = 0;

            try {
                int index = 0;
                while (index < _cache.Count) {
                    if (_cache[index].StartTime < limit) {
                        _cache.RemoveAt(index);
                        count++;
                    }
                    else {
                        index++;
                    }
                }
            }
            catch {
            }

            return count;
        }

        public void Save()
        {
            try {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer serializer = new XmlSerializer(typeof(List<FaxEventCacheItem>));
                XmlTextWriter xmlWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

                // Serialization goes to memory first, so the file is opened for writing only after
                // the XML has been produced. The UTF-8 bytes are then decoded to text and written
                // through a StreamWriter, which replaces any existing file.
                serializer.Serialize(xmlWriter, _cache);

                memoryStream = (MemoryStream)xmlWriter.BaseStream;
                StreamWriter sw = new StreamWriter(_cacheFile);
                sw.Write(Encoding.UTF8.GetString(memoryStream.ToArray()));
                sw.Close();
            }
            catch {
            }
        }

        public bool Load()
        {
            try {
                log.Debug("loading cache: " + _cacheFile);

                FileStream stm = new FileStream(_cacheFile, FileMode.Open, FileAccess.Read);
                XmlTextReader xmlReader = new XmlTextReader(stm);
                // DTDs are refused and no resolver is set, so the reader will not process a
                // doctype or load external entities while deserializing.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlReader.XmlResolver = null;
                XmlSerializer serializer = new XmlSerializer(typeof(List<FaxEventCacheItem>));

                _cache = (List<FaxEventCacheItem>)serializer.Deserialize(xmlReader);
                stm.Close();
            }
            catch {
                // Any failure, such as a missing file or bad XML, leaves an empty list rather than
                // a partial one.
                _cache = new List<FaxEventCacheItem>();
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// A value type, so each copy taken from Items (for example by foreach) is independent of the
    /// stored element.
    /// </summary>
    public struct FaxEventCacheItem
    {
        public int Channel;
        public Guid JobId;
        public DateTime StartTime;
        public GartaRix.Common.ChannelState state;
        public object Tag;
    }
}
