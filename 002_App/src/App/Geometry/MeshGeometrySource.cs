/*
 * Holds a mesh as a list of geometry pieces plus optional skeleton data, and lets callers
 * serialize it, rebuild it from its own XML, reshape it, and hand it to a display node.
 * Serialization writes a binary vertex/index/skinning/tangent stream into an archive entry and an
 * XML element that refers to that entry. Skeleton and alignment edits first turn read-only pieces
 * into editable copies through GetEditablePiece, then rewrite vertices in place. Many edits bump a
 * revision counter, which AcquireHandle compares against the revision its cached display handle
 * was built at. Animation lookups build lazy caches that ReleaseHandle clears.
 */
namespace App.Geometry {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using App.Tools;
	using Constraints;
	using Decorations;
	using DorvetecTypes;
	using Xml;

	internal abstract class MeshGeometrySource : IGeometrySource {
		/// <summary>
		/// Name of the element that WriteGeometryXml opens around everything it writes.
		/// </summary>
		protected const string DataElementName = "GeometryData";

		/// <summary>
		/// Set by AcquireHandle to the node that created the current handle.
		/// </summary>
		private IDisplayNode loader;
		public IDisplayNode Loader {
			get => loader;
			set => loader = value;
		}

		/// <summary>
		/// May be null; members here treat null as no pieces, except GetEditablePiece, which
		/// throws.
		/// </summary>
		protected List<GeometryPieceSource> pieces;
		public List<GeometryPieceSource> PieceList => pieces;
		/// <summary>
		/// Skeleton of the mesh; null means no bones, and the skeleton edits return without doing
		/// anything.
		/// </summary>
		protected SkeletonData data;
		public SkeletonData Data => data;

		public void ClearData() => data = null;

		/// <summary>
		/// Every min and max starts at 0, so the measured box always contains the origin: vertices
		/// whose x spans 2 to 5 give a width of 5, not 3. Each piece's data is opened and disposed
		/// in turn, and no pieces gives a zero vector.
		/// </summary>
		public Vector3 GetBoundsSize() {
			double num = 0;
			double num2 = 0;
			double num3 = 0;
			double num4 = 0;
			double num5 = 0;
			double num6 = 0;
			if (pieces != null) {
				foreach (GeometryPieceSource piece in pieces) {
					using (IGeometryPieceSourceData geometryPieceSourceData = piece.OpenData()) {
						foreach (PNTCVert pNTCVert in geometryPieceSourceData.Vertices) {
							PNTCVert pNTCVert2 = pNTCVert;
							if (pNTCVert2.Position.x < num) {
								num = pNTCVert2.Position.x;
							}
							if (pNTCVert2.Position.x > num2) {
								num2 = pNTCVert2.Position.x;
							}
							if (pNTCVert2.Position.y < num5) {
								num5 = pNTCVert2.Position.y;
							}
							if (pNTCVert2.Position.y > num6) {
								num6 = pNTCVert2.Position.y;
							}
							if (pNTCVert2.Position.z < num3) {
								num3 = pNTCVert2.Position.z;
							}
							if (pNTCVert2.Position.z > num4) {
								num4 = pNTCVert2.Position.z;
							}
						}

						continue;
					}
				}
			}

			return new Vector3(num2 - num, num6 - num5, num4 - num3);
		}

		/// <summary>
		/// Serializes this geometry inside a Fragment element, together with whatever the export
		/// writer collected, into an in-memory string. It then reads that string twice: first so
		/// the context can prepare from the whole fragment, then to parse it. Each child element
		/// goes to the mesh reader first and to the context only if the reader declines it; the
		/// reader becomes the returned copy.
		/// </summary>
		public MeshGeometrySource BuildFragment(ServiceContainer services) {
			StringBuilder stringBuilder = new();
			using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, XmlSettings.WriterSettings)) {
				SymbolExportWriter exportWriter = new();
				xmlWriter.WriteStartElement("Fragment");
				WriteGeometryXml(xmlWriter, exportWriter, "Geometry");
				exportWriter.WriteXml(xmlWriter);
				xmlWriter.WriteEndElement();
				xmlWriter.Flush();
			}

			MeshXmlReader result = new();
			XmlReadContext context = new(services);
			using (StringReader val = new StringReader(stringBuilder.ToString())) {
				using (XmlReader xmlReader = XmlReader.Create(val, XmlSettings.ReaderSettings)) {
					xmlReader.MoveToContent();
					context.Prepare(xmlReader);
				}
			}

			using (StringReader val = new StringReader(stringBuilder.ToString())) {
				using (XmlReader fragmentReader = XmlReader.Create(val, XmlSettings.ReaderSettings)) {
					fragmentReader.MoveToContent();
					XmlFormatter.ReadSimpleElement(fragmentReader, "Fragment", null, _ => {
						if (result.ParseMeshXml(fragmentReader, context)) {
							return true;
						}

						if (context.TryReadItem(fragmentReader)) {
							return true;
						}

						return false;
					});
				}
			}

			return result;
		}

		/// <summary>
		/// Layout: the int 4, the piece count, then per piece the kind, vertex count, 36 bytes per
		/// vertex (eight floats and an ARGB int), index count and 2 bytes per index. A piece with 3
		/// vertices and 3 indices takes 4+4+3*36+4+3*2 = 126 bytes. Doubles are narrowed to float,
		/// and BitConverter uses the machine's byte order.
		/// </summary>
		protected virtual void WriteDataStream(Stream stream) {
			int num = 4;
			stream.Write(BitConverter.GetBytes(num), 0, 4);
			stream.Write(BitConverter.GetBytes(pieces?.Count ?? 0), 0, 4);
			if (pieces != null) {
				foreach (GeometryPieceSource piece in pieces) {
					using (IGeometryPieceSourceData geometryPieceSourceData = piece.OpenData()) {
						stream.Write(BitConverter.GetBytes((int)piece.Kind), 0, 4);
						stream.Write(BitConverter.GetBytes(geometryPieceSourceData.NumVertices), 0, 4);
						foreach (PNTCVert pNTCVert in geometryPieceSourceData.Vertices) {
							PNTCVert pNTCVert2 = pNTCVert;
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.Position.x), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.Position.y), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.Position.z), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.Normal.x), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.Normal.y), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.Normal.z), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.TexCoord.x), 0, 4);
							stream.Write(BitConverter.GetBytes((float)pNTCVert2.TexCoord.y), 0, 4);
							stream.Write(BitConverter.GetBytes(pNTCVert2.Color.GetAsARGB()), 0, 4);
						}

						stream.Write(BitConverter.GetBytes(geometryPieceSourceData.NumIndices), 0, 4);
						foreach (ushort value in geometryPieceSourceData.Indices) {
							stream.Write(BitConverter.GetBytes(value), 0, 2);
						}

						continue;
					}
				}

				// A zero int opens the skinning section, which has one count per piece followed by
				// 24 bytes per skinned vertex (four 2-byte indices, each followed by a 4-byte
				// weight).
				stream.Write(BitConverter.GetBytes(0), 0, 4);
				foreach (GeometryPieceSource piece2 in pieces) {
					using (IGeometryPieceSourceData geometryPieceSourceData2 = piece2.OpenData()) {
						// Skin data is written only when it covers exactly one entry per vertex;
						// otherwise a count of 0 keeps the section aligned with the piece order.
						if (geometryPieceSourceData2.Type == GeometryType.Mesh && geometryPieceSourceData2.SkeletalVertices != null && geometryPieceSourceData2.NumSkeletalVertices == geometryPieceSourceData2.NumVertices) {
							stream.Write(BitConverter.GetBytes(geometryPieceSourceData2.NumSkeletalVertices), 0, 4);
							foreach (SkeletalVert skeletalVert in geometryPieceSourceData2.SkeletalVertices) {
								stream.Write(BitConverter.GetBytes(skeletalVert.Index0), 0, 2);
								stream.Write(BitConverter.GetBytes((float)skeletalVert.Weight0), 0, 4);
								stream.Write(BitConverter.GetBytes(skeletalVert.Index1), 0, 2);
								stream.Write(BitConverter.GetBytes((float)skeletalVert.Weight1), 0, 4);
								stream.Write(BitConverter.GetBytes(skeletalVert.Index2), 0, 2);
								stream.Write(BitConverter.GetBytes((float)skeletalVert.Weight2), 0, 4);
								stream.Write(BitConverter.GetBytes(skeletalVert.Index3), 0, 2);
								stream.Write(BitConverter.GetBytes((float)skeletalVert.Weight3), 0, 4);
							}

							continue;
						}

						stream.Write(BitConverter.GetBytes(0), 0, 4);
					}
				}

				// A zero int opens the tangent section: per piece a count, then four floats per
				// tangent, or 0 when the piece has none.
				stream.Write(BitConverter.GetBytes(0), 0, 4);
				foreach (GeometryPieceSource piece3 in pieces) {
					using (IGeometryPieceSourceData geometryPieceSourceData3 = piece3.OpenData()) {
						if (geometryPieceSourceData3.NumTangents > 0) {
							stream.Write(BitConverter.GetBytes(geometryPieceSourceData3.NumTangents), 0, 4);
							foreach (Vector4 vector in geometryPieceSourceData3.Tangents) {
								stream.Write(BitConverter.GetBytes((float)vector.x), 0, 4);
								stream.Write(BitConverter.GetBytes((float)vector.y), 0, 4);
								stream.Write(BitConverter.GetBytes((float)vector.z), 0, 4);
								stream.Write(BitConverter.GetBytes((float)vector.w), 0, 4);
							}

							continue;
						}

						stream.Write(BitConverter.GetBytes(0), 0, 4);
					}
				}
			}
		}

		/// <summary>
		/// A null name becomes "Geometry", so calls with the same name use the same entry path. The
		/// binary stream is written and closed before the XML refers to the entry's name. Pieces
		/// get their position in the list as an ordinal, and the skeleton is written only when
		/// present.
		/// </summary>
		public void WriteGeometryXml(XmlWriter xmlWriter, SymbolExportWriter exportWriter, string name) {
			xmlWriter.WriteStartElement(DataElementName);
			name ??= "Geometry";
			IArchiveEntry entry = exportWriter.Archive.CreateEntry("Data\\Geometry\\" + name + ".s3d");
			using (Stream stream = entry.OpenWriteStream()) {
				WriteDataStream(stream);
			}

			xmlWriter.WriteStartElement("MeshData");
			xmlWriter.WriteStartElement("FileRef");
			XmlFormatter.WriteAttribute(xmlWriter, "Name", entry.Name);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			if (pieces != null && pieces.Count > 0) {
				xmlWriter.WriteStartElement("GeometryDataPieces");
				int num = 0;
				foreach (GeometryPieceSource piece in pieces) {
					piece.WriteXml(xmlWriter, exportWriter, num);
					num++;
				}

				xmlWriter.WriteEndElement();
			}

			if (data != null) {
				data.WriteXml(name, xmlWriter, exportWriter);
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Counts bones by the length of the parent array, giving 0 when there is no skeleton or no
		/// parent array.
		/// </summary>
		public int BoneCount() => data?.ParentIds?.Length ?? 0;

		/// <summary>
		/// Only slots with a positive weight count, so an index left in a zero-weight slot never
		/// keeps a bone in use.
		/// </summary>
		public HashSet<ushort> CollectSkinnedBoneIndices() {
			HashSet<ushort> hashSet = new();
			if (PieceList != null) {
				foreach (GeometryPieceSource piece in PieceList) {
					using (IGeometryPieceSourceData geometryPieceSourceData = piece.OpenData()) {
						foreach (SkeletalVert skeletalVert in geometryPieceSourceData.SkeletalVertices) {
							for (int i = 0; i < 4; i++) {
								if (skeletalVert.GetWeight(i) > 0) {
									_ = hashSet.Add(skeletalVert.GetIndex(i));
								}
							}
						}

						continue;
					}
				}
			}

			return hashSet;
		}

		/// <summary>
		/// CreateSubset shrinks the skeleton to the bones in use and returns a map from old to new
		/// indices. Each positive-weight slot is then rewritten through that map; if the map sends
		/// 5 to 1, a slot holding 5 becomes 1. Zero-weight slots keep their old index. Every piece
		/// is made editable, even one without skin data.
		/// </summary>
		public void RemapBoneIndices() {
			if (data == null) {
				return;
			}

			data = data.CreateSubset(CollectSkinnedBoneIndices(), out Dictionary<ushort, ushort> dictionary);
			if (PieceList == null) {
				return;
			}

			for (int i = 0; i < PieceList.Count; i++) {
				DynamicPieceSource editable = GetEditablePiece(i);
				if (editable.SkeletalVertices == null) {
					continue;
				}

				for (int j = 0; j < editable.SkeletalVertices.Count; j++) {
					SkeletalVert skeletalVert = editable.SkeletalVertices[j];
					for (int k = 0; k < 4; k++) {
						if (skeletalVert.GetWeight(k) <= 0) {
							continue;
						}

						ushort index = skeletalVert.GetIndex(k);
						ushort value = dictionary[index];
						skeletalVert.SetIndex(k, value);
					}

					editable.SkeletalVertices[j] = skeletalVert;
				}
			}
		}

		/// <summary>
		/// Returns true at the first piece that has any skinned vertices.
		/// </summary>
		[MemberNotNullWhen(true, "GeometryDataPieces")]
		private bool HasSkinnedPieces() {
			if (PieceList == null) {
				return false;
			}

			foreach (GeometryPieceSource piece in PieceList) {
				using IGeometryPieceSourceData geometryPieceSourceData = piece.OpenData();
				if (geometryPieceSourceData.NumSkeletalVertices > 0) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true at the first piece that has no skinned vertices.
		/// </summary>
		[MemberNotNullWhen(true, "GeometryDataPieces")]
		private bool HasUnskinnedPieces() {
			if (PieceList == null) {
				return false;
			}

			foreach (GeometryPieceSource piece in PieceList) {
				using IGeometryPieceSourceData geometryPieceSourceData = piece.OpenData();
				if (geometryPieceSourceData.NumSkeletalVertices == 0) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only acts when skinned and unskinned pieces are mixed and a skeleton exists. It appends
		/// a bone with no name, an identity binding and parent ushort.MaxValue, the marker for a
		/// top-level bone. Each unskinned piece then gets one skin entry per vertex, bound with
		/// full weight to that bone, so with 10 existing bones every such vertex follows bone 10.
		/// </summary>
		public void AddRootBone() {
			if (!this.HasSkinnedPieces() || !this.HasUnskinnedPieces() || data == null) {
				return;
			}

			int value = -1;
			// Casting -1 to ushort gives 65535, the same value as ushort.MaxValue.
			List<ushort> list = [.. data.ParentIds, (ushort)value];
			int num = list.Count - 1;
			List<string> list2 = [.. data.BoneNames, null];
			List<SkeletonBonePosition> list3 = [.. data.BindingPositions, new SkeletonBonePosition {
				Orientation = Quaternion.IDENTITY,
				Scale = Vector3.UNIT_SCALE,
				Position = Vector3.ZERO
			}];
			data = new SkeletonData(list.ToArray(), list2.ToArray(), list3.ToArray(), data.Animations);
			if (PieceList == null) {
				return;
			}

			for (int i = 0; i < PieceList.Count; i++) {
				bool flag = false;
				using (IGeometryPieceSourceData geometryPieceSourceData = PieceList[i].OpenData()) {
					flag = geometryPieceSourceData.NumSkeletalVertices == 0;
				}

				if (flag) {
					DynamicPieceSource editable = GetEditablePiece(i);
					editable.SkeletalVertices = Enumerable.Repeat(new SkeletalVert {
						Index0 = (ushort)num,
						Weight0 = 1.0F
					}, editable.Vertices.Count).ToList();
				}
			}
		}

		/// <summary>
		/// Moves the skin weights of the named bones onto their parents; the bones stay in the
		/// skeleton. Names not found are dropped. Indices run in descending order, so a slot can
		/// climb several levels: detaching 7 and 3, where 7's parent is 3 and 3's parent is 1,
		/// moves a slot from 7 to 3 to 1.
		/// </summary>
		public void DetachBones(params string[] boneNames) {
			if (data == null || data.BindingPositions == null) {
				return;
			}

			int[] indices = (from index in boneNames.Select(FindBoneIndex)
							 where index != -1
							 orderby index descending
							 select index).ToArray();
			if (PieceList == null) {
				return;
			}

			for (int i = 0; i < PieceList.Count; i++) {
				DynamicPieceSource editable = GetEditablePiece(i);
				if (editable.SkeletalVertices == null) {
					continue;
				}

				for (int j = 0; j < editable.SkeletalVertices.Count; j++) {
					SkeletalVert value = editable.SkeletalVertices[j];
					for (int k = 0; k < 4; k++) {
						foreach (int i2 in indices) {
							if (value.GetIndex(k) != i2) {
								continue;
							}

							ushort num = data.ParentIds[i2];
							// A detached bone with no parent has nowhere to pass its weight, so
							// that slot's weight is set to zero.
							if (num != ushort.MaxValue) {
								value.SetIndex(k, num);
							}
							else {
								value.SetWeight(k, 0.0);
							}
						}

						// Weights are normalized again after each slot, so any weight removed is
						// shared among the slots that remain.
						value = value.WithNormalizedWeights();
					}

					editable.SkeletalVertices[j] = value;
				}
			}
		}

		/// <summary>
		/// Unknown names are dropped. Each rotation is multiplied in front of the bone's current
		/// binding orientation in a copy of the binding array, so two adjustments for the same bone
		/// add up. The copy then goes through SetBonePoses, which moves the skinned vertices as
		/// well.
		/// </summary>
		public void ApplyBoneAdjustments(Tuple<string, Quaternion>[] adjustments) {
			if (data == null || data.BindingPositions == null) {
				return;
			}

			IndexedAdjustment<int, Quaternion>[] array = [.. from pair in adjustments.Select(ToBoneAdjustment)
											 where pair.Index != -1
											 orderby pair.Index descending
											 select pair];
			SkeletonBonePosition[] array2 = [.. data.BindingPositions];
			foreach (IndexedAdjustment<int, Quaternion> adjustment in array) {
				SkeletonBonePosition skeletonBonePosition = array2[adjustment.Index];
				skeletonBonePosition.Orientation = adjustment.Adjustment * skeletonBonePosition.Orientation;
				array2[adjustment.Index] = skeletonBonePosition;
			}

			this.SetBonePoses(array2);
		}

		public int PieceCount() => pieces?.Count ?? 0;
		/// <summary>
		/// Falls back to an empty sequence when there are no pieces.
		/// </summary>
		public IEnumerable<IGeometryPieceSource> Pieces => (IEnumerable<IGeometryPieceSource>)pieces ?? [];
		public IEnumerable<IGeometryAnimationSource> Animations => data?.AnimationSources;
		public ushort[] BoneHierarchy => data?.ParentIds;
		public SkeletonBonePosition[] BoneBindingPose => data?.BindingPositions;

		/// <summary>
		/// Bumped by the edits below; AcquireHandle compares it with handleRevision.
		/// </summary>
		private int revision;

		/// <summary>
		/// Value of revision when the cached handle was created.
		/// </summary>
		private int handleRevision;

		public void IncrementRevision() {
			revision++;
		}

		public int Revision() => revision;

		/// <summary>
		/// Weak, so the handle can be collected; a collected handle counts as missing and is
		/// created again.
		/// </summary>
		private WeakReference handleReference;

		/// <summary>
		/// A null node returns null and changes nothing. A live handle built at an older revision
		/// is released and replaced, and a missing or collected one is created through the node,
		/// which is also stored as Loader.
		/// </summary>
		public GeometryHandle AcquireHandle(IDisplayNode node) {
			GeometryHandle handle = null;
			if (node != null) {
				if (handleReference != null) {
					handle = handleReference.Target as GeometryHandle;
				}

				if (handle != null && revision != handleRevision) {
					this.ReleaseHandle();
				}

				if (handleReference == null || handle == null) {
					Loader = node;
					handle = node.CreateGeometry(this);
					handleRevision = revision;
					handleReference = new WeakReference(handle);
				}
			}

			return handle;
		}

		/// <summary>
		/// Disposes the handle if it is still alive and drops the keyframe and playable-animation
		/// caches, so they are rebuilt from the current skeleton on next use.
		/// </summary>
		public void ReleaseHandle() {
			GeometryHandle handle = null;
			if (handleReference != null) {
				handle = handleReference.Target as GeometryHandle;
			}

			handle?.Dispose();
			handleReference = null;
			keyframes = null;
			playableAnimations = null;
		}

		/// <summary>
		/// The clip produces poses from the current binding, and those poses are then applied like
		/// any other new binding.
		/// </summary>
		public void ApplyAnimation(AnimationClip animation) {
			if (Data != null && Data.BindingPositions != null) {
				SkeletonBonePosition[] poses = animation.ApplyTo(Data.BindingPositions);
				this.SetBonePoses(poses);
			}
		}

		/// <summary>
		/// An array whose length differs from the bone count is ignored without error. Animations
		/// are rebound and vertices skinned while Data still holds the old binding; the new binding
		/// is stored only after both.
		/// </summary>
		public void SetBonePoses(SkeletonBonePosition[] skeletonBonePositions) {
			if (Data != null && Data.BindingPositions != null) {
				if (skeletonBonePositions.Length != Data.BindingPositions.Length) {
					return;
				}

				Data.RebindAnimations(skeletonBonePositions);
				this.ApplySkinning(skeletonBonePositions);
				Data.SetBindingPositions(skeletonBonePositions);
			}
		}

		/// <summary>
		/// The skinning matrices come from the skeleton and the new poses, and every piece is made
		/// editable first. Each vertex needs a skin entry at the same position. The revision goes
		/// up once per piece.
		/// </summary>
		private void ApplySkinning(SkeletonBonePosition[] skeletonBonePositions) {
			if (PieceList == null || Data == null) {
				return;
			}

			Matrix4[] array = Data.ComputeSkinningMatrices(skeletonBonePositions);
			for (int i = 0; i < PieceList.Count; i++) {
				DynamicPieceSource editable = GetEditablePiece(i);
				if (editable != null) {
					for (int j = 0; j < editable.Vertices.Count; j++) {
						PNTCVert pNTCVert = editable.Vertices[j];
						SkeletalVert skeletalVert = editable.SkeletalVertices[j];
						editable.Vertices[j] = this.SkinVertex(pNTCVert, skeletalVert, array);
					}
				}

				this.IncrementRevision();
			}
		}

		/// <summary>
		/// Blends up to four bone transforms by weight. Zero-weight slots are skipped, so their
		/// index is never used to read the matrix array. With weights 0.75 and 0.25 moving a point
		/// to (4,0,0) and (0,4,0), the result is (3,1,0). The blended normal is normalized again.
		/// </summary>
		private PNTCVert SkinVertex(PNTCVert pNTCVert, SkeletalVert skeletalVert, Matrix4[] boneMatrices) {
			Vector3 vector = pNTCVert.Position;
			Vector3 vector2 = pNTCVert.Normal;
			Vector3 position = (skeletalVert.Weight0 == 0.0 ? Vector3.ZERO : this.TransformPoint(boneMatrices[skeletalVert.Index0], vector) * skeletalVert.Weight0) + (skeletalVert.Weight1 == 0.0 ? Vector3.ZERO : this.TransformPoint(boneMatrices[skeletalVert.Index1], vector) * skeletalVert.Weight1) + (skeletalVert.Weight2 == 0.0 ? Vector3.ZERO : this.TransformPoint(boneMatrices[skeletalVert.Index2], vector) * skeletalVert.Weight2) + (skeletalVert.Weight3 == 0.0 ? Vector3.ZERO : this.TransformPoint(boneMatrices[skeletalVert.Index3], vector) * skeletalVert.Weight3);
			Vector3 vector3 = (skeletalVert.Weight0 == 0.0 ? Vector3.ZERO : this.TransformNormal(boneMatrices[skeletalVert.Index0], vector2) * skeletalVert.Weight0) + (skeletalVert.Weight1 == 0.0 ? Vector3.ZERO : this.TransformNormal(boneMatrices[skeletalVert.Index1], vector2) * skeletalVert.Weight1) + (skeletalVert.Weight2 == 0.0 ? Vector3.ZERO : this.TransformNormal(boneMatrices[skeletalVert.Index2], vector2) * skeletalVert.Weight2) + (skeletalVert.Weight3 == 0.0 ? Vector3.ZERO : this.TransformNormal(boneMatrices[skeletalVert.Index3], vector2) * skeletalVert.Weight3);
			pNTCVert.Position = position;
			pNTCVert.Normal = vector3.NormalisedCopy;
			return pNTCVert;
		}

		/// <summary>
		/// Uses the top three rows, translation column included; the bottom row is ignored, so no
		/// perspective divide happens.
		/// </summary>
		private Vector3 TransformPoint(Matrix4 matrix, Vector3 point) => new() {
			x = (matrix.m00 * point.x) + (matrix.m01 * point.y) + (matrix.m02 * point.z) + matrix.m03,
			y = (matrix.m10 * point.x) + (matrix.m11 * point.y) + (matrix.m12 * point.z) + matrix.m13,
			z = (matrix.m20 * point.x) + (matrix.m21 * point.y) + (matrix.m22 * point.z) + matrix.m23
		};

		/// <summary>
		/// Uses only the 3x3 part, so translation never moves a normal.
		/// </summary>
		private Vector3 TransformNormal(Matrix4 rot, Vector3 normal) => new() {
			x = (rot.m00 * normal.x) + (rot.m01 * normal.y) + (rot.m02 * normal.z),
			y = (rot.m10 * normal.x) + (rot.m11 * normal.y) + (rot.m12 * normal.z),
			z = (rot.m20 * normal.x) + (rot.m21 * normal.y) + (rot.m22 * normal.z)
		};

		/// <summary>
		/// Copy-on-write: a piece that is not already editable is copied into a DynamicPieceSource
		/// (vertices, indices, skin entries, tangents, kind and materials) and replaces the
		/// original in the list. Later calls for the same index therefore return that same copy.
		/// Materials are assigned, not cloned.
		/// </summary>
		private DynamicPieceSource GetEditablePiece(int index) {
			if (PieceList == null) {
				throw new InvalidOperationException();
			}

			GeometryPieceSource piece = PieceList[index];
			if (piece is not DynamicPieceSource editable) {
				DynamicPieceSource copy = new(this);
				using (IGeometryPieceSourceData geometryPieceSourceData = piece.OpenData()) {
					copy.Vertices = [.. geometryPieceSourceData.Vertices];
					copy.Indices = [.. geometryPieceSourceData.Indices];
					copy.SkeletalVertices = [.. geometryPieceSourceData.SkeletalVertices];
					copy.Tangents = [.. geometryPieceSourceData.Tangents];
				}

				copy.Kind = piece.Kind;
				copy.Materials = piece.Materials;
				editable = copy;
				PieceList[index] = editable;
			}

			return editable;
		}

		/// <summary>
		/// Built on first use by FindNearestKeyframe; cleared by ReleaseHandle.
		/// </summary>
		private List<BoneKeyframe> keyframes;

		/// <summary>
		/// Built on first use by PickRandomAnimation; cleared by ReleaseHandle.
		/// </summary>
		private AnimationClip[] playableAnimations;

		/// <summary>
		/// Returns true only when the skeleton has at least one animation clip.
		/// </summary>
		public bool HasBones() => data != null && data.Animations != null && data.Animations.Length != 0;

		/// <summary>
		/// The cache holds keyframed clips with a positive time, sorted by time in seconds. Times
		/// at or before the first entry return it, and times after the last return the last.
		/// Otherwise the pair around the time is found and the closer entry wins. A tie goes to the
		/// later one: with entries at 10 and 20, time 15 returns 20 and time 12 returns 10. No
		/// entries gives a zero-time entry with no clip.
		/// </summary>
		internal BoneKeyframe FindNearestKeyframe(double time) {
			if (keyframes == null) {
				keyframes = [];
				if (data != null && data.Animations != null && data.Animations.Length != 0) {
					AnimationClip[] array = data.Animations;
					foreach (AnimationClip track in array) {
						if (track.GetTimeInHours() > 0.0 && track.IsKeyframed()) {
							keyframes.Add(new BoneKeyframe(track));
						}
					}

					keyframes.Sort((BoneKeyframe a, BoneKeyframe b) => a.Time.CompareTo(b.Time));
				}
			}

			if (keyframes.Count > 0) {
				if (time <= keyframes[0].Time) {
					return keyframes[0];
				}

				if (time > keyframes[^1].Time) {
					return keyframes[^1];
				}

				for (int i = 0; i < keyframes.Count - 1; i++) {
					BoneKeyframe current = keyframes[i];
					BoneKeyframe next = keyframes[i + 1];
					if (time <= current.Time || time > next.Time) {
						continue;
					}

					double num = time - current.Time;
					double num2 = next.Time - time;
					if (num < num2) {
						return current;
					}

					return next;
				}
			}

			return new BoneKeyframe(0.0, null);
		}

		/// <summary>
		/// Playable clips are taken in order, stopping after the first zero-length clip, which is
		/// kept: A(5 s), B(0 s), C(3 s) gives A and B. One clip is returned without drawing a
		/// random number; several are chosen uniformly by Random.Next.
		/// </summary>
		internal AnimationClip PickRandomAnimation(Random random) {
			if (playableAnimations == null) {
				if (data != null && data.Animations != null) {
					List<AnimationClip> list = [];
					foreach (AnimationClip item in data.Animations.Where(track => track.IsPlayable())) {
						list.Add(item);
						if (item.LengthInSeconds == 0.0) {
							break;
						}
					}

					playableAnimations = [.. list];
				}
				else {
					playableAnimations = [];
				}
			}

			if (playableAnimations.Length == 0) {
				return null;
			}

			if (playableAnimations.Length == 1) {
				return playableAnimations[0];
			}

			int num = random.Next(playableAnimations.Length);
			return playableAnimations[num];
		}

		/// <summary>
		/// Merges every vertex position into a bounding box, making all pieces editable along the
		/// way. It then builds a rotation from -π/2 and the given axis, and a matrix combining a
		/// shift by minus the box's half height on y, that rotation, and a shift up by the half
		/// size the caller picks. Positions get the full matrix, while normals and tangents get
		/// only the rotation.
		/// </summary>
		private void BakeAlignment(Vector3 upAxis, Func<Vector3, double> getMinBound) {
			AxisAlignedBox axisAlignedBox = new();
			if (pieces != null) {
				for (int i = 0; i < pieces.Count; i++) {
					DynamicPieceSource editable = GetEditablePiece(i);
					foreach (PNTCVert item in editable.Vertices) {
						axisAlignedBox.Merge(item.Position);
					}
				}
			}

			double num = 0.0 - axisAlignedBox.HalfSize.y;
			Quaternion quaternion = new(-System.Math.PI / 2.0, upAxis);
			Matrix4 rot = new(quaternion);
			double num2 = getMinBound(axisAlignedBox.HalfSize);
			Matrix4 mat = Matrix4.GetTrans(new Vector3(0.0, num2, 0.0)) * rot * Matrix4.GetTrans(new Vector3(0.0, num, 0.0));
			if (pieces != null) {
				for (int j = 0; j < pieces.Count; j++) {
					DynamicPieceSource editable2 = GetEditablePiece(j);
					for (int k = 0; k < editable2.Vertices.Count; k++) {
						PNTCVert value = editable2.Vertices[k];
						Vector3 position = value.Position;
						position = mat * position;
						value.Position = position;
						Vector3 normal = value.Normal;
						normal = rot * normal;
						value.Normal = normal;
						editable2.Vertices[k] = value;
						if (editable2.Tangents?.Count > 0 && k < editable2.Vertices.Count) {
							Vector4 value2 = editable2.Tangents[k];
							value2 = rot * value2;
							editable2.Tangents[k] = value2;
						}
					}
				}
			}

			// Only bones whose parent is ushort.MaxValue have their binding moved and rotated.
			if (data != null) {
				int[] array = [.. data.ParentIds.Select((parent, index) => new IndexedParent<int, ushort>(index, parent)).Where(pair => pair.Parent == ushort.MaxValue).Select(pair => pair.Index)];
				int[] array2 = array;
				foreach (int num3 in array2) {
					SkeletonBonePosition skeletonBonePosition = data.BindingPositions[num3];
					skeletonBonePosition.Position = mat * skeletonBonePosition.Position;
					skeletonBonePosition.Orientation = quaternion * skeletonBonePosition.Orientation;
					data.BindingPositions[num3] = skeletonBonePosition;
				}
			}

			this.IncrementRevision();
		}

		/// <summary>
		/// Rotates about X and lifts by the box's half depth along z.
		/// </summary>
		public void BakeAlignToX() => BakeAlignment(Vector3.UNIT_X, (Vector3 halfSize) => halfSize.z);
		/// <summary>
		/// Rotates about Z and lifts by the box's half width along x.
		/// </summary>
		public void BakeAlignToZ() => BakeAlignment(Vector3.UNIT_Z, (Vector3 halfSize) => halfSize.x);

		/// <summary>
		/// An unknown name gives index -1, which ApplyBoneAdjustments filters out.
		/// </summary>
		private IndexedAdjustment<int, Quaternion> ToBoneAdjustment(Tuple<string, Quaternion> bonePair) => new(Array.IndexOf(data.BoneNames, bonePair.Item1), bonePair.Item2);

		/// <summary>
		/// Returns -1 for an unknown name, which DetachBones filters out.
		/// </summary>
		private int FindBoneIndex(string boneName) => Array.IndexOf(data.BoneNames, boneName);

		/// <summary>
		/// Pairs a clip with its time in seconds; the two-argument constructor also builds the
		/// empty result with no clip.
		/// </summary>
		internal readonly struct BoneKeyframe {
			public readonly double Time;

			public readonly AnimationClip Animation;

			public BoneKeyframe(double time, AnimationClip keyframes) {
				Time = time;
				Animation = keyframes;
			}

			public BoneKeyframe(AnimationClip keyframes) {
				// Converts the clip's time from hours to seconds: 0.5 hours gives 1800.
				Time = keyframes.GetTimeInHours() * 3600.0;
				Animation = keyframes;
			}
		}
	}
}
