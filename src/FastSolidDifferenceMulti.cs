/*
 * Subtracts a list of cutter breps from one brep, one cutter after another, and outputs every
 * piece that remains. SolveInstance gathers the inputs and pairs each brep with a bounding box,
 * caching cutter boxes per solution in bb_cache. It then passes them to ComputeDifference, either
 * as a background task in the pre-solve pass or inline when no task result exists.
 * ComputeDifference uses Excludes and BrepBrep to skip cutters that cannot reach a piece before
 * calling the Rhino boolean. Four menu flags choose which of these checks run, and Write and Read
 * save them with the document.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.SpatialSubd;
using GH_IO.Serialization;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Grasshopper.Kernel.Types;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Sasquatch
{
	public class FastSolidDifferenceMulti : GH_TaskCapableComponent<FastSolidDifferenceMulti.SolveResults>
	{
		/// <summary>
		/// Cutter boxes keyed by brep, filled in SolveInstance and emptied before and after each
		/// solution and when values change, so a box is only reused within one solution.
		/// </summary>
		Dictionary<Brep, BoundingBox> bb_cache;

		/// <summary>
		/// Set from the context menu: computeBB turns the box pre-check on, strictBounding picks
		/// accurate over loose boxes, trueIntersection switches to the BrepBrep relation test, and
		/// retainBB gives cut pieces the original box instead of a recomputed one.
		/// </summary>
		public bool computeBB;
		public bool strictBounding;
		public bool trueIntersection;
		public bool retainBB;

		public FastSolidDifferenceMulti()
		  : base("Fast Solid Difference", "FastSDiff",
			  "Multi-threaded boolean difference with inside-outside check",
			  "Sasquatch", "Brep")
		{
			bb_cache = new Dictionary<Brep, BoundingBox>();
			computeBB = true;
			strictBounding = true;
			trueIntersection = false;
			retainBB = true;
		}
		public override bool Write(GH_IWriter writer)
		{
			writer.SetBoolean("computeBBFastSolidDiff", computeBB);
			writer.SetBoolean("strictFastSolidDiff", strictBounding);
			writer.SetBoolean("trueIntFastSolidDiff", trueIntersection);
			writer.SetBoolean("retainFastSolidDiff", retainBB);

			return base.Write(writer);
		}

		public override bool Read(GH_IReader reader)
		{
			// TryGetBoolean leaves a field at its constructor default when the key is absent, so
			// files without these keys still load.
			reader.TryGetBoolean("computeBBFastSolidDiff", ref computeBB);
			reader.TryGetBoolean("strictFastSolidDiff", ref strictBounding);
			reader.TryGetBoolean("trueIntFastSolidDiff", ref trueIntersection);
			reader.TryGetBoolean("retainFastSolidDiff", ref retainBB);

			return base.Read(reader);
		}

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			ToolStripMenuItem computeItem = GH_DocumentObject.Menu_AppendItem(menu, "Compute Bounding Boxes", new System.EventHandler(this.Menu_ComputeClicked), true, computeBB);
			ToolStripMenuItem accurateItem = GH_DocumentObject.Menu_AppendItem(menu, "Accurate Bounding Boxes", new System.EventHandler(this.Menu_BoundingClicked), true, strictBounding);
			ToolStripMenuItem intersectionItem = GH_DocumentObject.Menu_AppendItem(menu, "Strict Intersection Check", new System.EventHandler(this.Menu_IntersectionClicked), true, trueIntersection);
			// This item is checked when retainBB is false, so its check mark means cut pieces get
			// a recomputed box.
			ToolStripMenuItem recomputeItem = GH_DocumentObject.Menu_AppendItem(menu, "Recompute Bounds of Cut Objects", new System.EventHandler(this.Menu_RetainBBClicked), true, !retainBB);

			computeItem.ToolTipText = "When checked computes bonding boxes to see if they intersect before performing boolean. If the breps are known to intersect, uncheck this for faster calculations.";
			accurateItem.ToolTipText = "When checked computes accurate bounding boxes to check if boolean difference computing should occur. Unchecking computes loose bounding boxes, which may be faster in some siuations.";
			intersectionItem.ToolTipText = "When checked computes if objects truly intersect before computing boolean difference. May speed up calculations in certain cases.";
			recomputeItem.ToolTipText = "When checked the bounding box is recomputed every time an object is cut by another object. May speed up calculations in certain cases.";
		}
		private void Menu_ComputeClicked(Object sender, System.EventArgs e)
		{
			// Each toggle records an undo event, flips one flag and expires the solution so the
			// result is recomputed with the new setting.
			RecordUndoEvent("Compute Bounding");
			computeBB = !computeBB;
			ExpireSolution(true);
		}

		private void Menu_BoundingClicked(Object sender, System.EventArgs e)
		{
			RecordUndoEvent("Accurate Bounding");
			strictBounding = !strictBounding;
			ExpireSolution(true);
		}

		private void Menu_IntersectionClicked(Object sender, System.EventArgs e)
		{
			RecordUndoEvent("True Intersection");
			trueIntersection = !trueIntersection;
			ExpireSolution(true);

		}

		private void Menu_RetainBBClicked(Object sender, System.EventArgs e)
		{
			RecordUndoEvent("Retain Bounding");
			retainBB = !retainBB;
			ExpireSolution(true);

		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddBrepParameter("Subtract From", "A", "Set to subtract from.", GH_ParamAccess.item);
			pManager.AddBrepParameter("Subtract With", "B", "Set to subtract with.", GH_ParamAccess.list);
			pManager.AddNumberParameter("Tolerance", "T", "Subtraction tolerance", GH_ParamAccess.item, DocumentTolerance());
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddBrepParameter("Result", "R", "Subtraction result.", GH_ParamAccess.list);
		}

		/// <summary>
		/// Starts from one piece, the whole of subtractFrom, and applies cutters in input order;
		/// each cutter is tried against every piece left by the earlier ones, and the pieces it
		/// produces replace the one it cut. For example, a slab split in two by the first cutter
		/// gives two pieces, and the second cutter is then tested against both. With no cutters the
		/// input comes back as it stands; once no pieces remain, later cutters are skipped and the
		/// list stays empty.
		/// </summary>
		private static SolveResults ComputeDifference(BrepBB subtractFrom, List<BrepBB> subtractWith, double tolerance, bool strict, bool accurate, bool retainBB, bool useBB)
		{
			SolveResults results = new SolveResults
			{
				Subtracted = new List<BrepBB> { subtractFrom }
			};

			if (subtractWith.Count > 0) {
				foreach(BrepBB cutter in subtractWith) {
					if(results.Subtracted.Count > 0) {
						// The loop reads results.Subtracted while changes go to this copy, since a
						// List cannot be changed while a foreach runs over it; Remove finds the
						// piece by reference because BrepBB does not override equality.
						List<BrepBB> subtracted = new List<BrepBB>(results.Subtracted);
						foreach(BrepBB rem in results.Subtracted) {

							// The relation test runs only when boxes are computed; with computeBB
							// off the branch below booleans every piece, so BoundingBox.Unset
							// values are never compared.
							if (useBB & strict) {
								switch (BrepBrep(cutter.Brep, cutter.BoundingBox, rem.Brep, rem.BoundingBox)) {
									case Relation.None:
										break;
									// The piece lies wholly inside the cutter, so it is dropped
									// without a boolean.
									case Relation.Inside:
										subtracted.Remove(rem);
										break;
									case Relation.Intersecting:
										subtracted.Remove(rem);
										{
											// A null result keeps the piece uncut; an empty array
											// adds nothing, so the piece drops out.
											Brep[] parts = Brep.CreateBooleanDifference(rem.Brep, cutter.Brep, tolerance);
											if (parts != null) {
												foreach (Brep part in parts) {
													// A piece of subtractFrom lies within subtractFrom,
													// so the original box still bounds it and the
													// overlap test stays conservative, at worst letting
													// through a cutter that misses; recomputing gives a
													// tighter box at the cost of one GetBoundingBox per
													// piece.
													if (retainBB)
														subtracted.Add(new BrepBB(part, subtractFrom.BoundingBox));
													else
														subtracted.Add(new BrepBB(part, accurate));
												}
											} else {
												subtracted.Add(rem);
											}
										}
										break;
									case Relation.Outside:
										break;
								}
							}
							else if (!useBB || !Excludes(rem.BoundingBox, cutter.BoundingBox)) {
								// Only pieces whose box overlaps the cutter's, or every piece when
								// boxes are off, reach here; the others stay in the copy
								// untouched.
								subtracted.Remove(rem);
								Brep[] parts = Brep.CreateBooleanDifference(rem.Brep, cutter.Brep, tolerance);
								if (parts != null) {
									// An empty result is taken to mean either the piece lies fully
									// inside the cutter or nothing happened. The start of its
									// first edge decides which: the piece is kept only if that
									// point is outside the cutter.
									if (parts.Length == 0) {
										if (!cutter.Brep.IsPointInside(rem.Brep.Edges[0].PointAtStart, tolerance, true))
											subtracted.Add(rem);
									} else {
										foreach (Brep part in parts) {
											if (retainBB)
												subtracted.Add(new BrepBB(part, subtractFrom.BoundingBox));
											else
												subtracted.Add(new BrepBB(part, accurate));
										}
									}
								} else {
									// As in the strict branch, a failed boolean keeps the piece uncut.
									subtracted.Add(rem);
								}
							}
						}
						// The copy becomes the piece list for the next cutter.
						results.Subtracted = new List<BrepBB>(subtracted);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// With tasks in use this runs twice per iteration: the pre-solve pass collects inputs and
		/// queues a task, and the second pass gets that task's result from GetSolveResults. Without
		/// a result, as when running single-threaded, the same input steps run inline.
		/// </summary>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			SolveResults results;

			if (InPreSolve)
			{
				Brep A = new Brep();
				List<GH_Brep> B = new List<GH_Brep>();
				double tol = 0.001;
				Task<SolveResults> task = null;

				if (DA.GetData(0, ref A) && DA.GetDataList(1, B) && DA.GetData(2, ref tol))
				{
					List<Brep> B_values = new List<Brep>();

					foreach (GH_Brep b in B)
						B_values.Add(b.Value);

					bool strict = trueIntersection;
					bool accurate = strictBounding;
					// The box of the piece to cut is computed even when computeBB is off; it is
					// what retainBB hands on to cut pieces.
					BrepBB A_bb = new BrepBB(A, accurate);
					List<BrepBB> B_bb = new List<BrepBB>();
					foreach (Brep b in B_values)
					{
						if (computeBB )
						{
							// A brep already in the cache reuses its box instead of calling
							// GetBoundingBox again.
							if (bb_cache.ContainsKey(b)){
								B_bb.Add(new BrepBB(b, bb_cache[b]));
							} else {
								BoundingBox bb = b.GetBoundingBox(accurate);
								B_bb.Add(new BrepBB(b, bb));
								bb_cache.Add(b, bb);
							}
						}
						else
						{
							// With computeBB off the cutter gets BoundingBox.Unset, which
							// ComputeDifference never reads because useBB is false.
							B_bb.Add(new BrepBB(b, BoundingBox.Unset));
						}

					}

					// All inputs, including cached boxes, are gathered here on the calling thread,
					// so the task itself never touches bb_cache.
					task = Task.Run(() => ComputeDifference(A_bb, B_bb, tol, strict, accurate, retainBB, computeBB), CancelToken);
				}

				// A null task is added when input collection fails, so the list still has one
				// entry per iteration.
				TaskList.Add(task);

				return;
			}

			if (!GetSolveResults(DA, out results))
			{
				Brep A = new Brep();
				if (!DA.GetData(0, ref A))
					return;

				List<GH_Brep> B = new List<GH_Brep>();
				if (!DA.GetDataList(1, B))
					return;

				// The default here is DocumentTolerance, while the pre-solve pass starts from
				// 0.001; either is replaced when input T supplies a value.
				double tol = DocumentTolerance();
				if (!DA.GetData(2, ref tol))
					return;

				List<Brep> B_values = new List<Brep>();

				foreach (GH_Brep b in B)
					B_values.Add(b.Value);

				bool strict = trueIntersection;
				bool accurate = strictBounding;
				BrepBB A_bb = new BrepBB(A, accurate);
				List<BrepBB> B_bb = new List<BrepBB>();
				foreach (Brep b in B_values)
				{
					if (computeBB)
					{
						if (bb_cache.ContainsKey(b))
						{
							B_bb.Add(new BrepBB(b, bb_cache[b]));
						}
						else
						{
							BoundingBox bb = b.GetBoundingBox(accurate);
							B_bb.Add(new BrepBB(b, bb));
							bb_cache.Add(b, bb);
						}
					}
					else
					{
						B_bb.Add(new BrepBB(b, BoundingBox.Unset));
					}
				}


				results = ComputeDifference(A_bb, B_bb, tol, strict, accurate, retainBB, computeBB);
			}

			// Only the breps are output; the boxes stay internal.
			if (results != null)
			{
				List<Brep> subtracted = new List<Brep>();

				foreach (BrepBB b in results.Subtracted)
					subtracted.Add(b.Brep);

				DA.SetDataList(0, subtracted);
			}
		}



		protected override void AfterSolveInstance()
		{
			base.AfterSolveInstance();
			bb_cache = new Dictionary<Brep, BoundingBox>();
		}

		protected override void BeforeSolveInstance()
		{
			base.BeforeSolveInstance();
			bb_cache = new Dictionary<Brep, BoundingBox>();
		}

		protected override void ValuesChanged()
		{
			base.ValuesChanged();
			bb_cache = new Dictionary<Brep, BoundingBox>();
		}

		/// <summary>
		/// Classifies b2 against brep: Outside when the boxes are apart or neither holds the other,
		/// Intersecting when the surfaces cross or touch or when brep lies inside b2, and Inside
		/// when b2 lies inside brep. The intersection tolerance is fixed at 0.0001, not taken from
		/// the T input.
		/// </summary>
		private static Relation BrepBrep(Brep brep, BoundingBox bbox, Brep b2, BoundingBox bbox2)
		{
			if(!Excludes(bbox, bbox2)) {
				Rhino.Geometry.Curve[] c;
				Rhino.Geometry.Point3d[] p;
				Rhino.Geometry.Intersect.Intersection.BrepBrep(brep, b2, 0.0001, out c, out p);
				if (c != null && c.Length > 0)
				{
					return Relation.Intersecting;
				}

				if (p != null && p.Length > 0)
				{
					return Relation.Intersecting;
				}

				// With no curve or point intersections, the two solids are either nested or apart.
				// One boundary point of b2 tests which. A brep inside b2 is left to the boolean,
				// which cuts it out as a void.
				if (!brep.IsPointInside(b2.Edges[0].PointAtStart, 0.00001, false))
					return b2.IsPointInside(brep.Edges[0].PointAtStart, 0.00001, false) ? Relation.Intersecting : Relation.Outside;

				// No crossing was found and a point of b2 lies inside brep, so b2 is nested within
				// brep.
				return Relation.Inside;
			}
			return Relation.Outside;
		}

		/// <summary>
		/// The piece's relation to the cutter as BrepBrep reports it, which decides whether the
		/// piece is kept, dropped or cut.
		/// </summary>
		private enum Relation
		{
			None = -1,
			Inside = 0,
			Intersecting = 1,
			Outside = 2
		}


		/// <summary>
		/// Returns true when the boxes are apart along any axis; boxes that only touch count as
		/// overlapping because the tests use strict comparisons. For example, X ranges 0 to 2 and 3
		/// to 5 give b1.Min.X 3 greater than b0.Max.X 2, so true.
		/// </summary>
		private static bool Excludes(BoundingBox b0, BoundingBox b1)
		{
			// Separating Axis Theorem: make sure the boxes are not actually intersecting
			if (b1.Max.X < b0.Min.X) return true;
			if (b1.Min.X > b0.Max.X) return true;

			if (b1.Max.Y < b0.Min.Y) return true;
			if (b1.Min.Y > b0.Max.Y) return true;

			if (b1.Max.Z < b0.Min.Z) return true;
			if (b1.Min.Z > b0.Max.Z) return true;

			return false;
		}
		/// <summary>
		/// Pairs a brep with the box used for overlap tests; the first constructor computes the
		/// box, and the second takes one that may be cached, inherited from subtractFrom or Unset.
		/// </summary>
		public class BrepBB
		{
			public Brep Brep;
			public BoundingBox BoundingBox;

			public BrepBB(Brep brep, bool accurate)
			{
				Brep = brep;
				BoundingBox = brep.GetBoundingBox(accurate);
			}

			public BrepBB(Brep brep, BoundingBox box)
			{
				Brep = brep;
				BoundingBox = box;
			}
		}

		/// <summary>
		/// Result of one iteration, passed from the task to the second SolveInstance pass: the
		/// remaining pieces of the brep being cut.
		/// </summary>
		public class SolveResults
		{
			public List<BrepBB> Subtracted { get; set; }
		}

		protected override Bitmap Icon
		{
			get
			{
				return Properties.Resource.FastSolidDiff;
			}
		}

		/// <summary>
		/// Grasshopper identifies this component type in saved documents by this value, so changing
		/// it breaks existing files.
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("5f99df5a-ead5-42ce-9472-b9ce0aa946ff"); }
		}

	}
}
