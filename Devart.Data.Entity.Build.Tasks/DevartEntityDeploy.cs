/*
 * Runs as an MSBuild task that splits each listed .edmx model into storage, conceptual and mapping
 * files. For each source item it loads the model, reads its metadata-processing setting, writes
 * the three files to the intermediate or primary output directory and records them as task items.
 * Files meant for embedding appear in both output properties, the others only in OutputFiles.
 */
namespace Devart.Data.Entity.Build.Tasks
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Microsoft.Build.Framework;
	using Microsoft.Build.Utilities;

	public class DevartEntityDeploy : Task
	{
		private readonly List<ITaskItem> outputResources = new List<ITaskItem>();
		private readonly List<ITaskItem> outputFiles = new List<ITaskItem>();
		private string primaryOutputPath;
		private string intermediateOutputPath = "";
		private ITaskItem[] sources;

		public override bool Execute()
		{
			try
			{
				// The lists are reset so that a task instance run again does not report items from
				// an earlier run.
				this.outputResources.Clear();
				this.outputFiles.Clear();

				DirectoryInfo primaryOutputDirectory = new DirectoryInfo(this.OutputPath);
				string primaryOutputPath = primaryOutputDirectory.FullName;

				DirectoryInfo intermediateOutputDirectory = new DirectoryInfo(this.intermediateOutputPath);
				string intermediateOutputPath = intermediateOutputDirectory.FullName;

				foreach (ITaskItem taskItem in this.Sources)
				{
					// A null item throws, and the catch below turns that into a logged error and a
					// false result.
					if (taskItem == null)
					{
						throw new ArgumentNullException("taskItem");
					}

					string edmxFilePath = taskItem.ItemSpec;
					ModelInfo modelInfo = EdmxFiles.CreateModelInfoFromRelativePath(edmxFilePath);

					// True when the model asks to embed its metadata in the assembly; a model
					// without this setting throws here.
					bool metadataArtifactProcessing = EdmxFiles.GetMetadataArtifactProcessing(modelInfo);

					string outputDirectory;
					if (metadataArtifactProcessing)
					{
						// Embed in output assembly
						outputDirectory = intermediateOutputPath;
					}
					else
					{
						// Copy to output directory
						outputDirectory = primaryOutputPath;
					}

					string[] modelFiles = EdmxFiles.GenerateModelFiles(modelInfo, edmxFilePath, outputDirectory);
					foreach (string modelFile in modelFiles)
					{
						TaskItem modelFileItem = CreateTaskItem(modelFile);
						// Every generated file goes to OutputFiles, and only embedded ones also go
						// to the resource list.
						if (metadataArtifactProcessing)
						{
							this.outputResources.Add(modelFileItem);
						}

						this.outputFiles.Add(modelFileItem);
					}
				}

				Log.LogMessage("DevartEntityDeploy succeeded for " + this.Sources.Length + " items.");
				return true;
			}
			catch (Exception ex)
			{
				// Any failure stops work on the remaining items and fails the task, but items
				// already added stay in the output lists.
				this.Log.LogError("DevartEntityDeploy: " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// LogicalName is the bare file name, so C:\obj\Models.Shop.csdl becomes Models.Shop.csdl,
		/// which MSBuild uses as the embedded resource name.
		/// </summary>
		private TaskItem CreateTaskItem(string fileName)
		{
			TaskItem item = new TaskItem(fileName);

			string logicalName = Path.GetFileName(fileName);
			item.SetMetadata("LogicalName", logicalName);

			return item;
		}

		#region Properties

		[Output]
		public ITaskItem[] EntityDataModelEmbeddedResources
		{
			get
			{
				return this.outputResources.ToArray();
			}
		}

		[Output]
		public ITaskItem[] OutputFiles
		{
			get
			{
				return this.outputFiles.ToArray();
			}
		}

		[Required]
		public string OutputPath
		{
			get
			{
				return this.primaryOutputPath;
			}
			set
			{
				this.primaryOutputPath = value;
			}
		}

		[Required]
		public string IntermediateOutputPath
		{
			get
			{
				return this.intermediateOutputPath;
			}
			set
			{
				this.intermediateOutputPath = value;
			}
		}

		[Required]
		public ITaskItem[] Sources
		{
			get
			{
				return this.sources;
			}
			set
			{
				this.sources = value;
			}
		}

		#endregion
	}
}
