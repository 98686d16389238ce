/*
 * Stand-in for the sync providers of the maker's Zalsabex.Stasy library, which is not available:
 * only what EntityContext needs. A record maps the names of an entity's stored fields to their
 * values as text. ListSyncProvider keeps the records of each type in one XML file in its folder,
 * <folder>\<type name>.xml, and creates the folder when it first writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zalsabex.Stasy.SyncProvider
{
	public interface ISyncProvider
	{
		IEnumerable<IDictionary<string, string>> Read(string typeName);

		void Write(string typeName, IEnumerable<IDictionary<string, string>> records);
	}

	public class ListSyncProvider : ISyncProvider
	{
		private readonly string _folder;

		public ListSyncProvider(string folder)
		{
			_folder = folder;
		}

		public IEnumerable<IDictionary<string, string>> Read(string typeName)
		{
			var file = FileOf(typeName);
			if (!File.Exists(file))
				return Enumerable.Empty<IDictionary<string, string>>();
			return XDocument.Load(file).Root.Elements()
				.Select(record => (IDictionary<string, string>)record.Elements().ToDictionary(it => it.Name.LocalName, it => it.Value))
				.ToList();
		}

		public void Write(string typeName, IEnumerable<IDictionary<string, string>> records)
		{
			Directory.CreateDirectory(_folder);
			new XElement("List", records.Select(record => new XElement(typeName, record.Select(it => new XElement(it.Key, it.Value)))))
				.Save(FileOf(typeName));
		}

		private string FileOf(string typeName)
		{
			return Path.Combine(_folder, typeName + ".xml");
		}
	}
}
