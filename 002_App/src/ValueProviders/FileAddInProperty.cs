/*
 * String property that names a file inside a folder chosen at resolve time. ResolveFolder starts
 * from the model file's directory, lets GetLocation handlers override it, resolves the result
 * against the model file and accepts it only if the directory exists. ResolveFileNames lists that
 * folder's top-level files matching FileFilter's patterns and returns their names relative to it.
 * A flag tracks whether any GetLocation handler is attached.
 */
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Expressions2;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace ValueProviders
{
	internal class FileAddInProperty : ModelHelpers.AddInPropertyBase, GalteZa.Extensions.IFileAddInProperty, GalteZa.Extensions.IAddInProperty
	{
		public FileAddInProperty(string name)
			: base(name, typeof(string), string.Empty)
		{
		}

		private EventHandler<GalteZa.Extensions.FileAddInPropertyGetLocationEventArgs> _onGetLocation;
		private bool _getLocationHandlerExists;

		public event EventHandler<GalteZa.Extensions.FileAddInPropertyGetLocationEventArgs> GetLocation
		{
			add
			{
				_onGetLocation = (EventHandler<FileAddInPropertyGetLocationEventArgs>)
							 Delegate.Combine(_onGetLocation, value);

				// Recomputed after every add or remove; when the last handler is removed the
				// delegate becomes null and the flag false.
				SetGetLocationHandlerExists(
					(_onGetLocation?.GetInvocationList()?.Any()).GetValueOrDefault());
			}
			remove
			{
				_onGetLocation = (EventHandler<FileAddInPropertyGetLocationEventArgs>)
							 Delegate.Remove(_onGetLocation, value);

				SetGetLocationHandlerExists(
					(_onGetLocation?.GetInvocationList()?.Any()).GetValueOrDefault());
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool HasGetLocationHandler()
		{
			return _getLocationHandlerExists;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetGetLocationHandlerExists(bool value)
		{
			_getLocationHandlerExists = value;
		}


		/// <summary>
		/// Gets or sets a file filter of expected file extensions, e.g. "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt".
		/// </summary>
		public string FileFilter { get; set; }

		internal string[] ResolveFileNames(GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> namedPropertyValues, GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue>[] hierarchicalProperties, GalteZa.Extensions.IAddInDataCache dataCache, App.Experiments.ProjectInfo project)
		{
			string directoryPath = ResolveFolder(namedPropertyValues, hierarchicalProperties, dataCache, project);
			if (directoryPath != null)
			{
				// Falls back to every file when FileFilter is null or yields no usable patterns.
				string[] searchPatterns = new string[] { "*" };
				if (this.FileFilter != null)
				{
					// Filter entries alternate description and patterns, so odd indexes hold
					// patterns separated by ';'. For "Images|*.png;*.jpg|All|*.*" the list is
					// *.png, *.jpg, *.* and dropping *.* leaves the first two.
					string[] strArray = this.FileFilter.Split('|');
					List<string> list = new List<string>();
					if (strArray.Length >= 2)
					{
						for (int i = 1; i < strArray.Length; i += 2)
						{
							list.AddRange(strArray[i].Split(';'));
						}
					}
					list.Remove("*");
					list.Remove("*.*");
					if (list.Count > 0)
					{
						searchPatterns = list.ToArray();
					}
				}
				// Each pattern is searched separately in the top folder only, and the combined
				// paths are sorted.
				var paths = searchPatterns.SelectMany((string searchPattern) => Directory.EnumerateFiles(directoryPath, searchPattern, SearchOption.TopDirectoryOnly)).OrderBy((string path) => path).ToArray();

				string prefixPath = Steps2.PathNormalizer.EnsureTrailingSeparator(directoryPath);

				// for each one remove the directoryPath and remove the '\' from the front
				return paths.Select((suffixPath) => suffixPath.Substring(prefixPath.Length)).ToArray();

			}
			else
			{
				return new string[0];
			}
		}


		internal string ResolveFolder(GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> namedPropertyValues, GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue>[] hierarchicalProperties, GalteZa.Extensions.IAddInDataCache dataCache, App.Experiments.ProjectInfo project)
		{
			// With no project or no file name the starting location is null, which handlers may
			// still replace.
			string modelPath = project?.FileName;
			string modelDirectoryPath = null;
			if (!string.IsNullOrWhiteSpace(modelPath))
			{
				modelDirectoryPath = Path.GetDirectoryName(modelPath);
			}
            
			GalteZa.Extensions.FileAddInPropertyGetLocationEventArgs fileAddInPropertyGetLocationEventArgs = new GalteZa.Extensions.FileAddInPropertyGetLocationEventArgs(namedPropertyValues, hierarchicalProperties, dataCache);
			fileAddInPropertyGetLocationEventArgs.Location = modelDirectoryPath;

			this._onGetLocation?.Invoke(this, fileAddInPropertyGetLocationEventArgs);
			string path = fileAddInPropertyGetLocationEventArgs.Location;
			if (!string.IsNullOrWhiteSpace(path))
			{
				string modelPath1 = null;
				try
				{
					// The handler's location is passed with the model file name to
					// ResolveFullPath; an InvalidOperationException from it means no folder.
					modelPath1 = Constraints.LocalFileReference.ResolveFullPath(path, project?.FileName, null);
				}
				catch (InvalidOperationException)
				{
					return null;
				}

				// A path that resolves but is not an existing directory also yields null, so
				// callers get either an existing folder or null.
				if (Directory.Exists(modelPath1))
				{
					return modelPath1;
				}
			}
			return null;
		}
	}
}
