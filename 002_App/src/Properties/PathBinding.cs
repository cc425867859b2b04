/*
 * Resolves a text path against an object definition into a reference path plus a bound object
 * chosen by the subclass. SetPath stores the text and calls Resolve. Resolve parses the text,
 * resolves the leading tokens to a reference and hands the remaining tokens to FindByName. A
 * failure leaves an error message instead of a bound object, and every resolve raises the changed
 * event. Changing the root or parent keeps the current path text and resolves it again in the new
 * context.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace Properties
{
	internal abstract class PathBinding
	{
		private PropertyChangedEventHandler instancePropertyChangedHandler;
		/// <summary>
		/// Only one of root and parent is set at a time, and Root prefers the parent's definition.
		/// </summary>
		private Storage.ObjectDefinition root;
		private Storage.IExportContext2 parent;
		/// <summary>
		/// Holds the path as last set or rebuilt; this is the text returned when nothing is bound.
		/// </summary>
		private string path;
		private object boundObject;
		private Expressions2.ReferencePath resolvedPath;
		private string errorMessage;
		private EventHandler changed;
		protected abstract string GetName(object item);

		protected abstract object FindByName(Hosting.ElementDefinition definition, string name);

		protected abstract NameHarvester ReferenceHarvester { get; }

		public PathBinding()
		{
			this.instancePropertyChangedHandler = this.OnInstancePropertyChanged;
		}

		public Storage.ObjectDefinition Root()
		{
			if (this.parent != null)
			{
				return this.parent.definition as Storage.ObjectDefinition;
			}
			return this.root;
		}

		public void SetRoot(Storage.ObjectDefinition definition)
		{
			this.SetContext(definition, null);
		}

		public void SetParent(Storage.IExportContext2 parentObject)
		{
			this.SetContext(null, parentObject);
		}

		private void SetContext(Storage.ObjectDefinition definition, Storage.IExportContext2 parentObject)
		{
			// The path is rebuilt before the context is swapped, so the text reflects the old
			// binding. It is then resolved against the new root or parent.
			string text = this.BuildPath();
			this.root = definition;
			this.parent = parentObject;
			this.path = null;
			this.boundObject = null;
			this.errorMessage = null;
			this.SetPath(text);
		}

		public object BoundObject()
		{
			return this.boundObject;
		}

		public Expressions2.ReferencePath PossibleValues()
		{
			return this.resolvedPath;
		}

		/// <summary>
		/// Resolves the stored reference path, not the bound object, against the given run space.
		/// </summary>
		public LogExpressions.ElementRunSpace Evaluate(Storage.ObjectRunSpace runSpace)
		{
			return this.resolvedPath.ResolveRunSpace(null, runSpace, new Calendars.ThrowingReporter());
		}

		private void OnInstancePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only an instance-name change rewrites the path, so a renamed target keeps its text
			// current.
			if (e.PropertyName == LogExpressions.ModelElement.InstanceNameKey)
			{
				this.path = this.BuildPath();
			}
		}

		/// <summary>
		/// With nothing bound, returns the stored text unchanged, which may be null. Otherwise it
		/// joins the reference path text and the subclass's name for the bound object with a dot: A
		/// and B give A.B. An empty result becomes the literal null.
		/// </summary>
		public string BuildPath()
		{
			if (this.boundObject == null)
			{
				return this.path;
			}
			string text = this.resolvedPath.GetPathText();
			if (text == null)
			{
				text = string.Empty;
			}
			if (this.boundObject != null)
			{
				text = Expressions2.PathUtilities.Join(new string[] { text, this.GetName(this.boundObject) }, ".");
			}
			if (string.IsNullOrEmpty(text))
			{
				text = "null";
			}
			return text;
		}

		public void SetPath(string value)
		{
			this.path = value;
			this.resolvedPath = Expressions2.ReferencePath.Empty;
			this.Resolve();
		}

		protected virtual bool ShowChildrenInPossibleValues
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Names come from the subclass's harvester over the current root. Children are included
		/// unless the subclass turns that off.
		/// </summary>
		public string[] GetPossibleValues()
		{
			return this.ReferenceHarvester.CollectNames(this.Root(), this.ShowChildrenInPossibleValues).ToArray<string>();
		}

		public void Clear()
		{
			this.path = null;
			this.errorMessage = null;
			this.boundObject = null;
			this.resolvedPath = Expressions2.ReferencePath.Empty;
		}

		/// <summary>
		/// Every resolve starts from an unbound, error-free state and ends by raising changed,
		/// whether it succeeded or not.
		/// </summary>
		public void Resolve()
		{
			this.errorMessage = null;
			this.boundObject = null;
			this.resolvedPath = Expressions2.ReferencePath.Empty;
			// An empty path, or null in any letter case, counts as no reference and is not an
			// error.
			if (string.IsNullOrEmpty(this.path) || ComponentExtensions.StringExtensions.IsSameIgnoreCase(this.path, "null"))
			{
				this.resolvedPath = Expressions2.ReferencePath.Empty;
			}
			else
			{
				Xml.ExpressionParser.ParseResult parseResult = Xml.ExpressionParser.Parse(this.path, null);
				if (parseResult.GetError() != null)
				{
					this.errorMessage = parseResult.GetError();
				}
				else
				{
					Expressions2.ReferenceResolver.ResolveOptions options = Expressions2.ReferenceResolver.ResolveOptions.AllFlags;
					Expressions2.ReferenceResolver.ObjectResolution resolution = Expressions2.ReferenceResolver.ResolveReference(parseResult.GetTokens(), 0, this.Root(), options);
					if (resolution.Error != null)
					{
						this.errorMessage = resolution.Error;
					}
					else if (resolution.Definition.GetTarget().Item != null && resolution.Definition.GetTarget().Item is Textures.ElementBase && resolution.Definition.GetTarget().IndexExpression == null)
					{
						this.errorMessage = string.Format(Localization.ResourceStrings.ErrorCannotFindReference(), this.path);
					}
					else
					{
						this.resolvedPath = resolution.Definition;
						if (resolution.Definition.GetElementDefinition() != null)
						{
							// The tokens after those the resolver consumed are joined and passed
							// to FindByName as the trailing name.
							this.boundObject = this.FindByName(resolution.Definition.GetElementDefinition(), Xml.ExpressionParser.JoinTokens(parseResult.GetTokens(), resolution.NextIndex, parseResult.GetTokens().Length - 1));
						}
						// If the reference has no element definition, or FindByName returns null,
						// the path counts as unresolved even though resolvedPath is kept.
						if (this.boundObject == null)
						{
							this.errorMessage = string.Format(Localization.ResourceStrings.ErrorCannotFindReference(), this.path);
						}
					}
				}
			}
			this.OnChanged();
		}

		public bool HasBoundObject()
		{
			return this.boundObject != null;
		}

		public string ErrorMessage()
		{
			return this.errorMessage;
		}

		/// <summary>
		/// Lets subclasses drop the bound object and notify listeners without clearing the path or
		/// the reference.
		/// </summary>
		protected void ClearBoundObject()
		{
			this.boundObject = null;
			this.OnChanged();
		}

		private void OnChanged()
		{
			if (this.changed != null)
			{
				this.changed.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Adds the handler in a compare-and-swap loop that retries when another thread has
		/// replaced the delegate in the meantime, so concurrent adds and removes are not lost.
		/// </summary>
		public void AddChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.changed;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler eventHandler3 = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, eventHandler3, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		public void RemoveChangedHandler(EventHandler handler)
		{
			EventHandler eventHandler = this.changed;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler eventHandler3 = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, eventHandler3, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}
	}
}
