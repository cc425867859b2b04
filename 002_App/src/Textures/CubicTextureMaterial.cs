/*
 * Represents a cube sky texture material built either from face bitmaps or from a single texture
 * file, stream or path. Bitmaps are re-encoded and made square, then wrapped as TextureSource
 * objects in textures, which CreateMaterial hands to the material factory. Thumbnails render a
 * single ktx file through a display node, draw another single file directly, or lay out the face
 * bitmaps as a strip or grid. XML writing stores either the single file reference or each indexed
 * image, and reading rebuilds images and textures from the same elements.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using App.Geometry;
using App.Tools;
using Constraints;
using Decorations;
using Visuals;

namespace Textures
{
	internal class CubicTextureMaterial : ImageAsset
	{
		/// <summary>
		/// Face bitmaps in the order given, or null for the single-file form. Individual entries
		/// may be null.
		/// </summary>
		private Bitmap[] images;

		/// <summary>
		/// Index-aligned with images in the bitmap form, otherwise a single source from a path or
		/// stream.
		/// </summary>
		private TextureSource[] textures;

		/// <summary>
		/// Passed to TextureSource when loading from a path or stream, and saved as the
		/// LinearColorSpace attribute.
		/// </summary>
		private bool linearColorSpace;

		/// <summary>
		/// Used to find a display library when a thumbnail is requested without a host.
		/// </summary>
		private ServiceContainer services;

		internal const string ElementName = "CubicTextureMaterial";

		/// <summary>
		/// Each bitmap is re-encoded first, then any non-square one is replaced with a square copy.
		/// A null sourceImages leaves both images and textures null.
		/// </summary>
		public CubicTextureMaterial(Bitmap[] sourceImages, string name, ServiceContainer serviceContainer)
			: base(name)
		{
			services = serviceContainer;
			if (sourceImages != null)
			{
				images = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(sourceImages, (Bitmap q) => ReencodeImage(q)));
			}
			if (images != null)
			{
				for (int index = 0; index < images.Length; index++)
				{
					images[index] = MakeSquare(images[index], name);
				}
			}
			textures = CreateTextureSources(images);
		}

		/// <summary>
		/// A null bitmap becomes TextureSource.Empty rather than being skipped, so face positions
		/// stay fixed. Null input returns null.
		/// </summary>
		private static TextureSource[] CreateTextureSources(Bitmap[] images)
		{
			if (images != null)
			{
				TextureSource[] sources = new TextureSource[images.Length];
				for (int index = 0; index < images.Length; index++)
				{
					if (images[index] != null)
					{
						sources[index] = TextureSource.FromBitmap(images[index]);
					}
					else
					{
						sources[index] = TextureSource.Empty;
					}
				}
				return sources;
			}
			return null;
		}

		/// <summary>
		/// The single-file form leaves images null, and textures holds one path source loaded in
		/// the chosen color space.
		/// </summary>
		public CubicTextureMaterial(string fileName, string name, ServiceContainer serviceContainer, bool linear = false)
			: base(name)
		{
			linearColorSpace = linear;
			services = serviceContainer;
			textures = new TextureSource[1];
			textures[0] = TextureSource.FromPath(fileName, linear);
		}

		/// <summary>
		/// A non-square image is stretched onto a new 512x512 bitmap and the original is disposed,
		/// so callers must not keep using the passed bitmap. For example, 1024x512 becomes 512x512
		/// with its width halved. Square and null images come back unchanged.
		/// </summary>
		private static Bitmap MakeSquare(Bitmap image, string name)
		{
			if (image != null && image.Width != image.Height)
			{
				System.Diagnostics.Trace.WriteLine("One or more images for skybox '" + (name ?? "[Unknown]") + "' is not a square texture. Skyboxes should be square textures, or they may not work correctly. These have been internally converted to 512x512 images.");
				Bitmap bitmap = new Bitmap(512, 512);
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
				{
					graphics.DrawImage(image, new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), new System.Drawing.Rectangle(System.Drawing.Point.Empty, image.Size), System.Drawing.GraphicsUnit.Pixel);
				}
				image.Dispose();
				image = bitmap;
			}
			return image;
		}

		/// <summary>
		/// Gives the first source that has a file name, or null when none does or textures is null.
		/// </summary>
		protected override TextureSource DefaultImage
		{
			get
			{
				if (textures != null)
				{
					return System.Linq.Enumerable.FirstOrDefault(textures, (TextureSource q) => q.FileName != null);
				}
				return null;
			}
		}

		/// <summary>
		/// Out-of-range indexes and missing images give null, so the thumbnail and XML code can
		/// skip absent faces.
		/// </summary>
		private Bitmap GetImage(int index)
		{
			if (images != null && index < images.Length)
			{
				return images[index];
			}
			return null;
		}

		internal override global::DorvetecTypes.IMaterial CreateMaterial(IMaterialFactory factory)
		{
			// A single source makes one textured material. Otherwise the sources are passed
			// reordered as indices 2, 1, 0, 4, 5, 3.
			if (textures.Length == 1)
			{
				return factory.CreateTexturedMaterial(textures[0]);
			}
			return factory.CreateMaterial(textures[2], textures[1], textures[0], textures[4], textures[5], textures[3]);
		}

		public override Image GetOrCreateThumbnail(IDisplayLibrary host, int width, int height)
		{
			// A single ktx file is not drawn with System.Drawing here. It is applied as a static
			// sky material in a display node, and the node's render becomes the thumbnail.
			if (textures.Length == 1 && textures[0].FileName.EndsWith("ktx", System.StringComparison.InvariantCultureIgnoreCase))
			{
				if (host == null)
				{
					// Without a host, the display library from the service container is used, and
					// with none available no thumbnail is made.
					host = services?.GetSlot<IDisplayLibrary>(ServiceContainer.ServiceSlot.Slot55);
				}
				if (host == null)
				{
					return null;
				}
				using (IDisplayNode node = host.GetDisplayFor(MaterialChannel.Channel1))
				{
					using (global::DorvetecTypes.IMaterial material = node.ParentGroup.CreateTexturedMaterial(TextureSource.FromPath(textures[0].FileName, linearColorSpace)))
					{
						node.ChildrenCollection.SetSkyType(global::EvlaRex.SkyType.StaticNoFloor);
						node.ChildrenCollection.SetSkyMaterial(material);
						Image result = node.RenderThumbnail(width, height);
						// The sky material is detached from the node before the using block
						// disposes it.
						node.ChildrenCollection.SetSkyMaterial((global::DorvetecTypes.IMaterial)null);
						return result;
					}
				}
			}
			// Every other case draws into a new bitmap. A drawing error is traced, and the bitmap
			// is still returned, possibly only partly drawn.
			Bitmap bitmap = new Bitmap(width, height);
			try
			{
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
				{
					if (images == null)
					{
						// In the single-file form the file is scaled to fill the whole thumbnail.
						using (System.Drawing.Image source = System.Drawing.Image.FromFile(textures[0].FileName))
						{
							graphics.DrawImage(source, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), new System.Drawing.Rectangle(0, 0, source.Width, source.Height), System.Drawing.GraphicsUnit.Pixel);
						}
					}
					else if (images.Length == 6)
					{
						// Six faces put four of them (indices 1, 4, 0, 5) side by side, each a
						// quarter of the width. For example, 200x50 gives 50x50 cells. Faces 2 and
						// 3 are not drawn.
						int faceWidth = bitmap.Width / 4;
						int faceHeight = bitmap.Height;
						Bitmap face = GetImage(1);
						if (face != null)
						{
							graphics.DrawImage(face, new System.Drawing.Rectangle(0, 0, faceWidth, faceHeight), new System.Drawing.Rectangle(0, 0, face.Width, face.Height), System.Drawing.GraphicsUnit.Pixel);
						}
						face = GetImage(4);
						if (face != null)
						{
							graphics.DrawImage(face, new System.Drawing.Rectangle(faceWidth, 0, faceWidth, faceHeight), new System.Drawing.Rectangle(0, 0, face.Width, face.Height), System.Drawing.GraphicsUnit.Pixel);
						}
						face = GetImage(0);
						if (face != null)
						{
							graphics.DrawImage(face, new System.Drawing.Rectangle(faceWidth * 2, 0, faceWidth, faceHeight), new System.Drawing.Rectangle(0, 0, face.Width, face.Height), System.Drawing.GraphicsUnit.Pixel);
						}
						face = GetImage(5);
						if (face != null)
						{
							graphics.DrawImage(face, new System.Drawing.Rectangle(faceWidth * 3, 0, faceWidth, faceHeight), new System.Drawing.Rectangle(0, 0, face.Width, face.Height), System.Drawing.GraphicsUnit.Pixel);
						}
					}
					else
					{
						// Any other count fills a 3x2 grid row by row, wrapping after the third
						// image. For example, 300x200 gives 100x100 cells. Null images leave their
						// cell blank but still advance, and images past the sixth are not drawn.
						int count = 0;
						int cellWidth = bitmap.Width / 3;
						int cellHeight = bitmap.Height / 2;
						int x = 0;
						int y = 0;
						foreach (Bitmap image in images)
						{
							if (image != null && count < 6)
							{
								graphics.DrawImage(image, new System.Drawing.Rectangle(x, y, cellWidth, cellHeight), new System.Drawing.Rectangle(0, 0, image.Width, image.Height), System.Drawing.GraphicsUnit.Pixel);
							}
							x += cellWidth;
							if (count == 2)
							{
								y += cellHeight;
								x = 0;
							}
							count++;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Exception creating thumbnail for cubic texture. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
			}
			return bitmap;
		}

		internal override string XmlElementName
		{
			get
			{
				return ElementName;
			}
		}

		internal override void WriteAttributesToXml(XmlWriter writer)
		{
			base.WriteAttributesToXml(writer);
			global::Xml.XmlFormatter.WriteBoolAttributeIfTrue(writer, "LinearColorSpace", linearColorSpace);
		}

		internal override void WriteBodyToXml(XmlWriter writer, SymbolExportWriter exportWriter)
		{
			base.WriteBodyToXml(writer, exportWriter);
			// The file-based form saves only its file reference. The bitmap form writes one Image
			// element per index, with the Index attribute checked against a default of 0 and no
			// image reference for null faces, so positions survive a round trip.
			if (images == null && textures.Length == 1)
			{
				writer.WriteStartElement("Image");
				global::Xml.XmlFormatter.WriteImageReference(writer, (global::Xml.ItemsDocumentWriter)exportWriter, textures[0].FileName, null, "Textures\\" + Name);
				writer.WriteEndElement();
			}
			else if (images != null)
			{
				writer.WriteStartElement("Images");
				for (int i = 0; i < images.Length; i++)
				{
					writer.WriteStartElement("Image");
					global::Xml.XmlFormatter.WriteIntAttributeIfChanged(writer, "Index", i, 0);
					if (GetImage(i) != null)
					{
						global::Xml.XmlFormatter.WriteImageReference(writer, (global::Xml.ItemsDocumentWriter)exportWriter, null, GetImage(i), "Textures\\" + Name);
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		internal override void ReadAttributesFromXml(XmlReader reader)
		{
			base.ReadAttributesFromXml(reader);
			// The color space is read with the attributes because body reading passes
			// linearColorSpace to TextureSource.FromStream.
			global::Xml.XmlFormatter.ReadBoolAttribute(reader, "LinearColorSpace", new System.Action<bool>(SetLinearColorSpace));
		}

		internal override bool ReadBodyFromXml(XmlReader reader, Xml.XmlReadContext context)
		{
			// Base elements are tried first. Then a single Image element becomes the one texture
			// source, read from the archive stream.
			if (base.ReadBodyFromXml(reader, context))
			{
				return true;
			}
			if (global::Xml.XmlFormatter.ReadSimpleElement(reader, "Image", null, (XmlReader imageReader) => global::Xml.XmlFormatter.ReadStreamEntry(imageReader, ((global::Xml.XmlReadContext)context).Archive(), false, delegate(System.Tuple<System.IO.Stream, string> entry)
			{
				textures = new TextureSource[1];
				textures[0] = TextureSource.FromStream(entry.Item1, entry.Item2, linearColorSpace);
			})))
			{
				return true;
			}
			// Inside Images, each image read is placed at its Index, and the list is padded with
			// nulls as needed. For example, index 3 into an empty list gives [null, null, null,
			// image]. textures is rebuilt after every image so it stays aligned.
			if (global::Xml.XmlFormatter.ReadSimpleElement(reader, "Images", null, delegate(XmlReader imagesReader)
			{
				int index = 0;
				if (global::Xml.XmlFormatter.ReadSimpleElement(reader, "Image", delegate(XmlReader attributeReader)
				{
					global::Xml.XmlFormatter.ReadBoolAttribute(attributeReader, "Index", (int value) =>
					{
						index = value;
					});
				}, delegate(XmlReader imageReader)
				{
					Bitmap image = null;
					byte[] data;
					bool result = global::Xml.XmlFormatter.ReadImageBytes(imagesReader, (global::Xml.XmlReadContext)context, out data, delegate(Image read)
					{
						image = read as Bitmap;
					});
					if (image != null)
					{
						List<Bitmap> list = new List<Bitmap>();
						if (images != null)
						{
							list.AddRange(images);
						}
						while (index >= list.Count)
						{
							list.Add(null);
						}
						// MakeSquare may dispose the decoded bitmap and store its square copy in
						// its place.
						list[index] = MakeSquare(image, Name);
						images = list.ToArray();
						textures = CreateTextureSources(images);
					}
					return result;
				}))
				{
					return true;
				}
				return false;
			}))
			{
				return true;
			}
			return false;
		}

		private Bitmap ReencodeImage(Bitmap image)
		{
			return base.ReencodeIfNeeded(image);
		}

		private void SetLinearColorSpace(bool value)
		{
			linearColorSpace = value;
		}
	}
}
