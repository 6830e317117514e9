// Stand-in for BizTalk Server's management object model (Microsoft.BizTalk.ExplorerOM). It keeps
// one group in an XML file instead of the management SQL database: the connection string
// "SERVER=<server>;DATABASE=<db>;..." names the file <db>.xml in the folder <server>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.BizTalk.ExplorerOM
{
    public class BtsCatalogExplorer : IDisposable
    {
        private string connectionString;
        private string groupFile;
        private XDocument group;

        /// <summary>
        /// Setting it loads the group file; a missing file throws, as an unreachable database would.
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value };
                string file = Path.Combine((string)builder["SERVER"], (string)builder["DATABASE"] + ".xml");
                group = XDocument.Load(file);
                groupFile = file;
                connectionString = value;
            }
        }

        public NamedCollection<Application> Applications
        {
            get
            {
                return new NamedCollection<Application>(
                    group.Root.Elements("application").Select(e => new Application(e)), a => a.Name);
            }
        }

        /// <summary>
        /// Writes the tracking changes made since loading back to the group file.
        /// </summary>
        public void SaveChanges()
        {
            group.Save(groupFile);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The artifacts of one level in file order, with a string indexer that gives null for an
    /// unknown name.
    /// </summary>
    public class NamedCollection<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> items;
        private readonly Func<T, string> nameOf;

        internal NamedCollection(IEnumerable<T> items, Func<T, string> nameOf)
        {
            this.items = items.ToList();
            this.nameOf = nameOf;
        }

        public T this[string name]
        {
            get { return items.FirstOrDefault(item => nameOf(item) == name); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
