/*
 * Reads .edmx model files and extracts their runtime sections into separate files. A model is
 * loaded into a ModelInfo whose namespace prefixes are chosen from the Edmx Version attribute, so
 * the same XPath queries work against both the 1.0 and the 2.0 schema URIs. GenerateModelFiles
 * derives .ssdl, .csdl and .msl paths from the model's relative path and writes the three schemas
 * there, while GetMetadataArtifactProcessing reads the designer setting that decides the target
 * directory.
 */
namespace Devart.Data.Entity.Build.Tasks
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;

	internal static class EdmxFiles
	{
		public static ModelInfo CreateModelInfo(string modelFileName)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities that the file
			// references.
			doc.XmlResolver = null;
			doc.Load(modelFileName);

			// A version other than 1.0 or 2.0 gives None, and GetXmlNamespaces then throws an
			// ArgumentException.
			EntityFrameworkVersion version = GetEntityFrameworkVersion(doc);
			XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
			foreach (KeyValuePair<string, string> ns in GetXmlNamespaces(version))
			{
				mgr.AddNamespace(ns.Key, ns.Value);
			}

			return new ModelInfo(modelFileName, doc, mgr);
		}

		public static ModelInfo CreateModelInfoFromRelativePath(string relativeModelFileName)
		{
			// The path is made absolute for loading, but callers still pass the relative form to
			// GetOutputFileNames.
			string modelFileName = new FileInfo(relativeModelFileName).FullName;
			return CreateModelInfo(modelFileName);
		}

		public static string[] GenerateModelFiles(ModelInfo model, string relativeModelFileName, string outputDirectory)
		{
			string[] outputFileNames = GetOutputFileNames(relativeModelFileName, outputDirectory);
			if (outputFileNames.Length != 3)
			{
				throw new ArgumentException("GetOutputFileNames() returned invalid values.");
			}

			string ssdlFileName = outputFileNames[0];
			string csdlFileName = outputFileNames[1];
			string mslFileName = outputFileNames[2];

			// If any of the three sections is missing, WriteNode throws, and files already written
			// for earlier sections stay on disk.
			XmlNode node = model.SelectSingleNode("/edmx:Edmx/edmx:Runtime/edmx:StorageModels/ssdl:Schema");
			WriteNode(node, ssdlFileName);

			node = model.SelectSingleNode("/edmx:Edmx/edmx:Runtime/edmx:ConceptualModels/concept:Schema");
			WriteNode(node, csdlFileName);

			node = model.SelectSingleNode("/edmx:Edmx/edmx:Runtime/edmx:Mappings/map:Mapping");
			WriteNode(node, mslFileName);

			return outputFileNames;
		}

		public static string[] GetOutputFileNames(string relativeModelFileName, string outputDirectory)
		{
			// The extension is dropped and directory separators become dots, so on Windows
			// Models\Shop.edmx becomes Models.Shop and the outputs are Models.Shop.ssdl, .csdl and
			// .msl.
			string relativeModelNetName = Path.ChangeExtension(relativeModelFileName, null).Replace(Path.DirectorySeparatorChar, '.');
			string ssdlFileName = Path.Combine(outputDirectory, relativeModelNetName + ".ssdl");
			string csdlFileName = Path.Combine(outputDirectory, relativeModelNetName + ".csdl");
			string mslFileName = Path.Combine(outputDirectory, relativeModelNetName + ".msl");
			return new string[] { ssdlFileName, csdlFileName, mslFileName };
		}

		public static bool GetMetadataArtifactProcessing(ModelInfo modelInfo)
		{
			XmlNode node = modelInfo.SelectSingleNode(
					"/edmx:Edmx/edmx:Designer/edmx:Connection/edmx:DesignerInfoPropertySet/edmx:DesignerProperty[@Name='MetadataArtifactProcessing']/@Value");

			if (node == null)
			{
				throw new ArgumentException("Failed to get MetadataArtifactProcessing attribute value");
			}

			// The match ignores case, and any other value gives false, which Execute treats as
			// copying to the output directory.
			return String.Compare("EmbedInOutputAssembly", node.Value, StringComparison.InvariantCultureIgnoreCase) == 0;
		}


		private static IEnumerable<KeyValuePair<string, string>> GetXmlNamespaces(EntityFrameworkVersion version)
		{
			List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
			// Both versions bind the same five prefixes to different URIs, so the XPath strings
			// stay the same; None throws.
			switch (version)
			{
				case EntityFrameworkVersion.Ver1:
				{
					result.Add(new KeyValuePair<string, string>("edmx", "http://schemas.microsoft.com/ado/2007/06/edmx"));
					result.Add(new KeyValuePair<string, string>("ssdl", "http://schemas.microsoft.com/ado/2006/04/edm/ssdl"));
					result.Add(new KeyValuePair<string, string>("concept", "http://schemas.microsoft.com/ado/2006/04/edm"));
					result.Add(new KeyValuePair<string, string>("map", "urn:schemas-microsoft-com:windows:storage:mapping:CS"));
					result.Add(new KeyValuePair<string, string>("design", "http://schemas.microsoft.com/ado/2007/06/edmx"));
					break;
				}
				case EntityFrameworkVersion.Ver2:
				{
					result.Add(new KeyValuePair<string, string>("edmx", "http://schemas.microsoft.com/ado/2008/10/edmx"));
					result.Add(new KeyValuePair<string, string>("ssdl", "http://schemas.microsoft.com/ado/2009/02/edm/ssdl"));
					result.Add(new KeyValuePair<string, string>("concept", "http://schemas.microsoft.com/ado/2008/09/edm"));
					result.Add(new KeyValuePair<string, string>("map", "http://schemas.microsoft.com/ado/2008/09/mapping/cs"));
					result.Add(new KeyValuePair<string, string>("design", "http://schemas.microsoft.com/ado/2008/10/edmx"));
					break;
				}
				default:
					throw new ArgumentException("Entity Framework version is not recognized.");
			}

			return result;
		}

		private static EntityFrameworkVersion GetEntityFrameworkVersion(XmlDocument doc)
		{
			XmlNode node = null;
			// With more than one child, the first is taken to be the XML declaration, as shown
			// below, and the second to be the root.
			if (doc.ChildNodes.Count > 1)
			{
				// <?xml version="1.0" encoding="ASCII"?>
				// <edmx:Edmx Version="2.0" ...
				node = doc.ChildNodes[1];
			}
			else
			{
				node = doc.FirstChild;
			}

			if (node == null)
			{
				return EntityFrameworkVersion.None;
			}

			// The prefix must literally be edmx, although case is ignored; any other root name
			// gives None.
			if (String.Compare(node.Name, "edmx:edmx", StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				return EntityFrameworkVersion.None;
			}

			XmlAttribute versionAttr = node.Attributes["Version"];
			if (versionAttr == null)
			{
				return EntityFrameworkVersion.None;
			}

			// Only the exact strings 1.0 and 2.0 are recognised, so 3.0 falls through to None.
			if (versionAttr.Value == "1.0")
			{
				return EntityFrameworkVersion.Ver1;
			}

			if (versionAttr.Value == "2.0")
			{
				return EntityFrameworkVersion.Ver2;
			}

			return EntityFrameworkVersion.None;
		}

		private static void WriteNode(XmlNode node, string fileName)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			XmlDocument doc = new XmlDocument();
			// A deep copy of the node becomes the root of a new document and brings its whole
			// subtree.
			XmlNode importedNode = doc.ImportNode(node, true);
			doc.AppendChild(importedNode);

			FileInfo fileInfo = new FileInfo(fileName);
			DirectoryInfo targetDirectory = fileInfo.Directory;

			if (!targetDirectory.Exists)
			{
				targetDirectory.Create();
			}

			using (XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				// A declaration is written first, and the output is indented UTF-8 that overwrites
				// any existing file.
				writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
				doc.Save(writer);
			}
		}
	}

	internal enum EntityFrameworkVersion
	{
		None = 0,
		Ver1 = 1,
		Ver2 = 2,
	}
}
