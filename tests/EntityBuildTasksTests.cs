/*
 * Drives the DevartEntityDeploy build task with a build engine that records errors. Deploy makes a
 * temporary project folder, sets it as the current directory so relative Sources resolve, and sets
 * bin and obj as output paths. Each test then writes .edmx files built by Model and calls Execute.
 * A model marked EmbedInOutputAssembly is expected in obj as embedded resources, and one marked
 * CopyToOutputDirectory in bin. A model without the designer property logs one error and produces
 * no outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Devart.Data.Entity.Build.Tasks;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;

namespace Tests
{
	public class EntityBuildTasksTests
	{
		/// <summary>
		/// Format template whose {0} takes the MetadataArtifactProcessing value; passing an empty
		/// string instead of this block leaves the model without the property.
		/// </summary>
		private const string DesignerProperty = "<edmx:Designer><edmx:Connection><edmx:DesignerInfoPropertySet><edmx:DesignerProperty Name=\"MetadataArtifactProcessing\" Value=\"{0}\" /></edmx:DesignerInfoPropertySet></edmx:Connection></edmx:Designer>";

		/// <summary>
		/// Builds a minimal EDMX: version and edmx namespace on the root, one empty storage Schema,
		/// one conceptual Schema and one Mapping, each in the namespace passed in, then the
		/// designer block; the 2.0 and 1.0 models pass matching namespace sets.
		/// </summary>
		private static string Model(string version, string edmx, string ssdl, string csdl, string msl, string designer)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><edmx:Edmx Version=\"" + version + "\" xmlns:edmx=\"" + edmx + "\"><edmx:Runtime>"
				+ "<edmx:StorageModels><Schema Namespace=\"S\" xmlns=\"" + ssdl + "\" /></edmx:StorageModels>"
				+ "<edmx:ConceptualModels><Schema Namespace=\"C\" xmlns=\"" + csdl + "\" /></edmx:ConceptualModels>"
				+ "<edmx:Mappings><Mapping Space=\"C-S\" xmlns=\"" + msl + "\" /></edmx:Mappings></edmx:Runtime>" + designer + "</edmx:Edmx>";
		}

		private static DevartEntityDeploy Deploy(string directory, Engine engine, params string[] sources)
		{
			// Only the Models subfolder is made here; the tests write the .edmx files after this
			// call and before Execute.
			Directory.CreateDirectory(Path.Combine(directory, "Models"));
			// MSBuild runs a task in its project's folder, where relative Sources resolve.
			Environment.CurrentDirectory = directory;
			DevartEntityDeploy task = new DevartEntityDeploy();
			task.BuildEngine = engine;
			task.Sources = sources.Select(s => (ITaskItem)new TaskItem(s)).ToArray();
			task.OutputPath = "bin";
			task.IntermediateOutputPath = "obj";
			return task;
		}

		[Fact]
		public void SplitsV2ModelToEmbedAndV1ModelToCopy()
		{
			string directory = Directory.CreateTempSubdirectory().FullName;
			Engine engine = new Engine();
			DevartEntityDeploy task = Deploy(directory, engine, "Models/Sales.edmx", "Hr.edmx");
			File.WriteAllText(Path.Combine(directory, "Models/Sales.edmx"), Model("2.0", "http://schemas.microsoft.com/ado/2008/10/edmx",
				"http://schemas.microsoft.com/ado/2009/02/edm/ssdl", "http://schemas.microsoft.com/ado/2008/09/edm",
				"http://schemas.microsoft.com/ado/2008/09/mapping/cs", string.Format(DesignerProperty, "EmbedInOutputAssembly")));
			File.WriteAllText(Path.Combine(directory, "Hr.edmx"), Model("1.0", "http://schemas.microsoft.com/ado/2007/06/edmx",
				"http://schemas.microsoft.com/ado/2006/04/edm/ssdl", "http://schemas.microsoft.com/ado/2006/04/edm",
				"urn:schemas-microsoft-com:windows:storage:mapping:CS", string.Format(DesignerProperty, "CopyToOutputDirectory")));

			Assert.True(task.Execute(), string.Join("\n", engine.Errors));

			// Embedded outputs take the source's relative path with the separator turned into a
			// dot, so Models/Sales.edmx becomes obj/Models.Sales.ssdl, while the root-level
			// Hr.edmx copies to bin/Hr.ssdl and its siblings.
			string[] embedded = { "obj/Models.Sales.ssdl", "obj/Models.Sales.csdl", "obj/Models.Sales.msl" };
			string[] copied = { "bin/Hr.ssdl", "bin/Hr.csdl", "bin/Hr.msl" };
			// Expected local root names: the ssdl and csdl parts have a Schema root, the msl part
			// a Mapping root.
			string[] roots = { "Schema", "Schema", "Mapping" };
			for (int i = 0; i < 3; i++)
			{
				XmlDocument document = new XmlDocument();
				document.Load(Path.Combine(directory, embedded[i]));
				Assert.Equal(roots[i], document.DocumentElement.LocalName);
				document.Load(Path.Combine(directory, copied[i]));
				Assert.Equal(roots[i], document.DocumentElement.LocalName);
			}
			// OutputFiles lists absolute paths, embedded files first, each group in ssdl, csdl,
			// msl order; only the three embedded files are also EntityDataModelEmbeddedResources,
			// with the bare file name as LogicalName.
			Assert.Equal(embedded.Concat(copied).Select(f => Path.Combine(directory, f)), task.OutputFiles.Select(i => i.ItemSpec));
			Assert.Equal(embedded.Select(f => Path.Combine(directory, f)), task.EntityDataModelEmbeddedResources.Select(i => i.ItemSpec));
			Assert.Equal(embedded.Select(Path.GetFileName), task.EntityDataModelEmbeddedResources.Select(i => i.GetMetadata("LogicalName")));
			// Index 5 is the last copied file, Hr.msl; copied outputs carry a LogicalName as well.
			Assert.Equal("Hr.msl", task.OutputFiles[5].GetMetadata("LogicalName"));
		}

		[Fact]
		public void FailsOnModelWithoutMetadataArtifactProcessing()
		{
			string directory = Directory.CreateTempSubdirectory().FullName;
			Engine engine = new Engine();
			DevartEntityDeploy task = Deploy(directory, engine, "Plain.edmx");
			File.WriteAllText(Path.Combine(directory, "Plain.edmx"), Model("2.0", "http://schemas.microsoft.com/ado/2008/10/edmx",
				"http://schemas.microsoft.com/ado/2009/02/edm/ssdl", "http://schemas.microsoft.com/ado/2008/09/edm",
				"http://schemas.microsoft.com/ado/2008/09/mapping/cs", ""));

			Assert.False(task.Execute());
			// The single logged message is prefixed with the task name, and Execute returns false.
			Assert.Equal(new[] { "DevartEntityDeploy: Failed to get MetadataArtifactProcessing attribute value" }, engine.Errors);
			Assert.Empty(task.OutputFiles);
		}

		/// <summary>
		/// Minimal IBuildEngine that keeps error messages for the assert text and ignores warnings,
		/// messages and custom events; nested project builds throw.
		/// </summary>
		private class Engine : IBuildEngine
		{
			public readonly List<string> Errors = new List<string>();

			public bool ContinueOnError
			{
				get { return false; }
			}

			public int LineNumberOfTaskNode
			{
				get { return 0; }
			}

			public int ColumnNumberOfTaskNode
			{
				get { return 0; }
			}

			public string ProjectFileOfTaskNode
			{
				get { return "test.proj"; }
			}

			public void LogErrorEvent(BuildErrorEventArgs e)
			{
				this.Errors.Add(e.Message);
			}

			public void LogWarningEvent(BuildWarningEventArgs e)
			{
			}

			public void LogMessageEvent(BuildMessageEventArgs e)
			{
			}

			public void LogCustomEvent(CustomBuildEventArgs e)
			{
			}

			public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
			{
				throw new NotSupportedException();
			}
		}
	}
}
