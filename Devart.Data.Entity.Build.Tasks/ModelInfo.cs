/*
 * Pairs a loaded model document with the namespace manager built for its version, so that
 * SelectSingleNode queries can use the edmx, ssdl, concept and map prefixes.
 */
namespace Devart.Data.Entity.Build.Tasks
{
	using System.Xml;

	public class ModelInfo
	{
		public readonly string FileName;
		private readonly XmlDocument document;
		private readonly XmlNamespaceManager namespaceManager;

		public ModelInfo(string fileName, XmlDocument document, XmlNamespaceManager namespaceManager)
		{
			this.FileName = fileName;
			this.document = document;
			this.namespaceManager = namespaceManager;
		}

		public XmlNode SelectSingleNode(string xpath)
		{
			return this.document.SelectSingleNode(xpath, namespaceManager);
		}
	}
}
