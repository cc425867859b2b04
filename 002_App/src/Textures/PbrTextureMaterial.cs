/*
 * Holds a physically based material as four texture slots: albedo, normal, a packed
 * roughness-metallic map and displacement. CreateFromMaps fills the slots from file paths, packing
 * separate channel maps into one temporary PNG through CombineImages when needed. Saving writes an
 * Images element with one child per slot whose file exists, and reading offers each child to the
 * slots in turn; albedo drives the thumbnail and comes first for the default image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using App.Geometry;
using App.Tools;
using Decorations;
using DorvetecTypes;
using Support;
using Visuals;
using XmlFormatter = Xml.XmlFormatter;
namespace Textures;

internal class PbrTextureMaterial : ImageAsset
{
	/// <summary>
	/// One named texture; the slot name is both its XML element name and part of its exported entry
	/// name.
	/// </summary>
	private class TextureSlot
	{
		private readonly string slotName;

		private TextureSource texture;

		public string GetSlotName()
		{
			return slotName;
		}

		public string FilePath => texture?.FileName;

		public TextureSlot(string y)
		{
			slotName = y;
		}

		/// <summary>
		/// Clears the slot first, so a null or missing path leaves it empty rather than keeping an
		/// older texture.
		/// </summary>
		public void LoadFile(string y)
		{
			texture = null;
			if (y != null && File.Exists(y))
			{
				texture = TextureSource.FromPath(y, false);
			}
		}

		public TextureSource GetImage()
		{
			return texture;
		}

		internal void WriteXml(System.Xml.XmlWriter y, SymbolExportWriter z, string aa)
		{
			// Slots without a texture whose file still exists write nothing, so the Images element
			// may have fewer than four children.
			if (texture == null || texture.FileName == null || !File.Exists(texture.FileName))
			{
				return;
			}
			y.WriteStartElement(GetSlotName());
			// The entry name joins the material name, slot name and file extension; CopyFileTo
			// supplies its bytes from the current file.
			XmlFormatter.WriteFragmentEntry(y, z, $"Textures\\{aa}_{GetSlotName()}.{Path.GetExtension(texture.FileName)}", CopyFileTo);
			y.WriteEndElement();
		}

		internal bool ReadXml(System.Xml.XmlReader y, Xml.XmlReadContext z)
		{
			// The texture comes from the named stream entry inside this slot's element, replacing
			// any texture already held.
			return XmlFormatter.ReadSimpleElement(y, GetSlotName(), null, delegate(System.Xml.XmlReader reader)
			{
				return XmlFormatter.ReadNamedStreamEntry(reader, z, delegate(string name, Stream stream)
				{
					texture = TextureSource.FromStream(stream, name, false);
				});
			});
		}

		private void CopyFileTo(Stream y)
		{
			using FileStream fileStream = new FileStream(texture.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			fileStream.CopyTo(y);
		}
	}

	internal const string MaterialTypeName = "PBRTextureMaterial";

	private readonly TextureSlot albedoSlot = new TextureSlot("Albedo");

	private readonly TextureSlot normalSlot = new TextureSlot("Normal");

	private readonly TextureSlot roughnessMetallicSlot = new TextureSlot("RoughnessMetallic");

	private readonly TextureSlot displacementSlot = new TextureSlot("Displacement");

	internal override bool SpecializePerMaterialProvider => true;

	/// <summary>
	/// Picks the first slot holding an image, in the order albedo, normal, roughness-metallic,
	/// displacement.
	/// </summary>
	protected override TextureSource DefaultImage => GetAlbedoSlot()?.GetImage() ?? GetNormalSlot()?.GetImage() ?? GetRoughnessMetallicSlot()?.GetImage() ?? GetDisplacementSlot()?.GetImage();

	public PbrTextureMaterial(string y)
		: base(y)
	{
	}

	private TextureSlot GetAlbedoSlot()
	{
		return albedoSlot;
	}

	private TextureSlot GetNormalSlot()
	{
		return normalSlot;
	}

	private TextureSlot GetRoughnessMetallicSlot()
	{
		return roughnessMetallicSlot;
	}

	private TextureSlot GetDisplacementSlot()
	{
		return displacementSlot;
	}

	internal override IMaterial CreateMaterial(IMaterialFactory y)
	{
		return y.CreateMaterial(GetAlbedoSlot().GetImage(), GetNormalSlot().GetImage(), GetRoughnessMetallicSlot().GetImage(), GetDisplacementSlot().GetImage());
	}

	/// <summary>
	/// Only the albedo file is used; y and z are the thumbnail width and height, and without an
	/// albedo file the result is null.
	/// </summary>
	public override Image GetOrCreateThumbnail(IDisplayLibrary host, int y, int z)
	{
		if (GetAlbedoSlot().FilePath != null && File.Exists(GetAlbedoSlot().FilePath))
		{
			using FileStream fileStream = TextureSource.OpenFile(GetAlbedoSlot().FilePath);
			using Bitmap bitmap = new Bitmap(fileStream);
			return bitmap.GetThumbnailImage(y, z, null, IntPtr.Zero);
		}
		return null;
	}

	internal override string XmlElementName => "PBRTextureMaterial";

	internal override void WriteBodyToXml(System.Xml.XmlWriter y, SymbolExportWriter z)
	{
		base.WriteBodyToXml(y, z);
		y.WriteStartElement("Images");
		GetAlbedoSlot().WriteXml(y, z, Name);
		GetNormalSlot().WriteXml(y, z, Name);
		GetRoughnessMetallicSlot().WriteXml(y, z, Name);
		GetDisplacementSlot().WriteXml(y, z, Name);
		y.WriteEndElement();
	}

	internal override bool ReadBodyFromXml(System.Xml.XmlReader y, Xml.XmlReadContext z)
	{
		// Elements the base reader accepts are not looked at here; otherwise the Images block is
		// tried, each child offered to the slots in write order until one accepts it.
		if (base.ReadBodyFromXml(y, z))
		{
			return true;
		}
		return XmlFormatter.ReadSimpleElement(y, "Images", null, delegate(System.Xml.XmlReader reader)
		{
			if (GetAlbedoSlot().ReadXml(reader, z))
			{
				return true;
			}
			if (GetNormalSlot().ReadXml(reader, z))
			{
				return true;
			}
			if (GetRoughnessMetallicSlot().ReadXml(reader, z))
			{
				return true;
			}
			if (GetDisplacementSlot().ReadXml(reader, z))
			{
				return true;
			}
			return false;
		});
	}

	public static PbrTextureMaterial CreateFromMaps(string materialName, string albedoMap, string y, string z, string aa, string ab, string ac)
	{
		PbrTextureMaterial material = new PbrTextureMaterial(materialName);
		material.GetAlbedoSlot().LoadFile(albedoMap);
		material.GetNormalSlot().LoadFile(y);
		material.GetDisplacementSlot().LoadFile(ac);
		// When z and aa name the same file it already packs both channels; with no separate ab
		// map, or ab being that same file, it is loaded unchanged.
		if (!string.IsNullOrWhiteSpace(z) && !string.IsNullOrWhiteSpace(aa) && z == aa)
		{
			if (string.IsNullOrWhiteSpace(ab) || ab == z)
			{
				material.GetRoughnessMetallicSlot().LoadFile(z);
			}
			else
			{
				// Roughness and metallic come from the same file, so that file's red channel stays
				// red and its green channel is kept as it is; only the red channel
				// of the separate occlusion map is read, into blue.
				string text = CombineImages(z, aa, ab, (Color? R1, Color? R2, Color? R3) => Color.FromArgb(R1?.R ?? 0, R2?.G ?? 0, R3?.R ?? 0));
				material.GetRoughnessMetallicSlot().LoadFile(text);
			}
		}
		else if (!string.IsNullOrWhiteSpace(z) || !string.IsNullOrWhiteSpace(aa) || !string.IsNullOrWhiteSpace(ab))
		{
			// Separate maps are packed by red channel, z into red, aa into green and ab into blue,
			// with absent maps giving 0: z red 200, aa red 50 and no ab yield (200, 50, 0).
			string text = CombineImages(z, aa, ab, (Color? R1, Color? R2, Color? R3) => Color.FromArgb(R1?.R ?? 0, R2?.R ?? 0, R3?.R ?? 0));
			material.GetRoughnessMetallicSlot().LoadFile(text);
		}
		return material;
	}

	private static string CombineImages(string y, string z, string aa, Func<Color?, Color?, Color?, Color> generatePixel)
	{
		// The arguments keep their order: y reaches generatePixel as its first color, z as its
		// second and aa as its third.
		Bitmap bitmap = (string.IsNullOrWhiteSpace(y) ? null : new Bitmap(y));
		Bitmap bitmap2 = (string.IsNullOrWhiteSpace(z) ? null : new Bitmap(z));
		Bitmap bitmap3 = (string.IsNullOrWhiteSpace(aa) ? null : new Bitmap(aa));
		// These start as the originals and are swapped for resized copies only when a size
		// differs, which the reference checks below use to dispose just the copies.
		Bitmap bitmap4 = bitmap;
		Bitmap bitmap5 = bitmap2;
		Bitmap bitmap6 = bitmap3;
		// Width and height are maxima taken separately, so 512x256 and 256x512 inputs give
		// 512x512; both callers pass at least one non-blank path, so neither is zero.
		int num = Math.Max((int?)bitmap?.Width ?? 0, Math.Max((int?)bitmap2?.Width ?? 0, (int?)bitmap3?.Width ?? 0));
		int num2 = Math.Max((int?)bitmap?.Height ?? 0, Math.Max((int?)bitmap2?.Height ?? 0, (int?)bitmap3?.Height ?? 0));
		if (bitmap != null && (bitmap.Width != num || bitmap.Height != num2))
		{
			bitmap4 = new Bitmap(bitmap, num, num2);
		}
		if (bitmap2 != null && (bitmap2.Width != num || bitmap2.Height != num2))
		{
			bitmap5 = new Bitmap(bitmap2, num, num2);
		}
		if (bitmap3 != null && (bitmap3.Width != num || bitmap3.Height != num2))
		{
			bitmap6 = new Bitmap(bitmap3, num, num2);
		}
		using Bitmap bitmap7 = new Bitmap(num, num2, PixelFormat.Format24bppRgb);
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
			{
				Color? r = bitmap4?.GetPixel(i, j);
				Color? r2 = bitmap5?.GetPixel(i, j);
				Color? r3 = bitmap6?.GetPixel(i, j);
				Color color = generatePixel.Invoke(r, r2, r3);
				bitmap7.SetPixel(i, j, color);
			}
		}
		if (bitmap4 != bitmap)
		{
			bitmap4?.Dispose();
		}
		if (bitmap5 != bitmap2)
		{
			bitmap5?.Dispose();
		}
		if (bitmap6 != bitmap3)
		{
			bitmap6?.Dispose();
		}
		// The result goes to a temporary PNG whose path the caller loads into the
		// roughness-metallic slot.
		string tempFileName = TempFolder.Default.GetTempFilePathWithExtension(".png");
		bitmap7.Save(tempFileName, System.Drawing.Imaging.ImageFormat.Png);
		return tempFileName;
	}
}
