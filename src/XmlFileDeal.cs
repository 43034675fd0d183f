/*
 * Each call loads the whole ignore file afresh, edits or reads its Soft elements by ID attribute,
 * and saves it back, so nothing is held between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VelneVo
{
    /// <summary>
    /// Keeps the ids of ignored updates in an XML file: &lt;SoftList&gt;&lt;Soft ID="42" /&gt;&lt;/SoftList&gt;.
    /// A missing file holds no ids.
    /// </summary>
    public static class XmlFileDeal
    {
        public static List<string> GetAllSoftID(string file)
        {
            // A Soft element without an ID attribute yields null in the list.
            return Load(file).Root.Elements("Soft").Select(e => (string)e.Attribute("ID")).ToList();
        }

        public static void AddSoftID(string softId, string file)
        {
            XDocument doc = Load(file);
            // Duplicates are not checked: adding "42" twice stores two elements, and
            // DeleteSoftID("42") later removes both.
            doc.Root.Add(new XElement("Soft", new XAttribute("ID", softId)));
            doc.Save(file);
        }

        public static void DeleteSoftID(string softId, string file)
        {
            XDocument doc = Load(file);
            doc.Root.Elements("Soft").Where(e => (string)e.Attribute("ID") == softId).Remove();
            // Saving creates the file when Load started from an empty SoftList.
            doc.Save(file);
        }

        private static XDocument Load(string file)
        {
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("SoftList"));
        }
    }
}
