/*
 * Fillets chosen edges of one Brep, with a start and an end radius for each edge, and can run each
 * solve iteration on a worker task. In the pre-solve pass SolveInstance reads the inputs, starts a
 * task that runs ComputeFillet, and queues it. In the later pass it collects that result, or reads
 * the inputs again and computes on the calling thread. ComputeFillet drops unusable edge indices,
 * pads or trims both radius lists to the edge count, then calls RhinoCommon's
 * Brep.CreateFilletEdges, and SolveResults carries the resulting Brep array to the output.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper;
using Rhino.Geometry;
using Rhino;
using System.Drawing;
using System.Threading.Tasks;

namespace Sasquatch
{
    public class FilletEdgesMulti : GH_TaskCapableComponent<FilletEdgesMulti.SolveResults>
    {
        public FilletEdgesMulti()
          : base("Fillet Edges Variable", "FilEdgeVar", "Multi-Threaded Variable Edge Fillet", "Sasquatch", "Brep")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Shape", "S", "Shape to fillet.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Edge Indeces", "I", "Indices of edges to fillet.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Start Radii", "R1", "Radii of fillet at start of edge for each edge.", GH_ParamAccess.list);
            pManager.AddNumberParameter("End Radii", "R2", "Radii of fillet at end of edge for each edge. If no value is input, the start radii will be used", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Blend Type", "B", "Blend type to use for filleting. 0 = Chamfer, 1 = Fillet, 2 = Blend.", GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter("Rail Type", "R", "Rail type to used for filleting. 0 = Distance From Edge, 1 = Rolling Ball, 2 = Distance Between Rails.", GH_ParamAccess.item, 1);
            // DocumentTolerance() is evaluated when the parameters are registered, so the default
            // is the tolerance at that moment; the 0.001 in SolveInstance is only a starting value
            // that GetData overwrites.
            pManager.AddNumberParameter("Tolerance", "T", "Absolute tolerance. Default is document tolerance.", GH_ParamAccess.item, GH_Component.DocumentTolerance());

            // Because End Radii is optional, reading input 3 can fail without ending the solve,
            // and the start radii are then copied in its place.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Shape", "S", "Filleted Shape.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Changes the lists it is given in place, removing and appending entries, so each call
        /// needs lists of its own; being static, it touches no component state and can run on a
        /// worker task.
        /// </summary>
        private static SolveResults ComputeFillet(Brep brep, List<int> edgeIndices, List<double> startRadii, List<double> endRadii, int blendType, int railType, double tolerance)
        {
            SolveResults results = new SolveResults();

            // Enumerates a copy because the body removes items from edgeIndices, and removing from
            // the list being enumerated would break the loop.
            foreach (int index in new List<int>(edgeIndices))
            {
                // Drops negative indices, indices past the edge count and edges without exactly
                // two faces, such as naked or non-manifold ones.
                if (index < 0 || brep.Edges.Count <= index || brep.Edges[index].AdjacentFaces().Length != 2)
                {
                    // The dropped edge's radii go with it. The last radius stays, since it also
                    // serves the edges past the end of its list.
                    int position = edgeIndices.IndexOf(index);
                    // Example: edges [5, 9, 12], start radii [2, 3], and edge 9 invalid. Position
                    // 1 is not below 1, so both radii stay, and after the loop edges [5, 12] pair
                    // with [2, 3].
                    if (position < startRadii.Count - 1)
                        startRadii.RemoveAt(position);
                    if (position < endRadii.Count - 1)
                        endRadii.RemoveAt(position);
                    // Remove takes out the first occurrence, the one whose radii went above; the
                    // loop meets each copy of a repeated bad index.
                    edgeIndices.Remove(index);
                }
            }

            // Makes the start radii exactly as long as the edge list: extras are cut off, and
            // missing ones repeat the last radius, e.g. edges [0, 1, 2, 3] with radii [1.0, 2.0]
            // become [1.0, 2.0, 2.0, 2.0].
            if (edgeIndices.Count != startRadii.Count)
            {
                if (edgeIndices.Count < startRadii.Count)
                    startRadii.RemoveRange(edgeIndices.Count, startRadii.Count - edgeIndices.Count);
                else if (edgeIndices.Count > startRadii.Count)
                {
                    double lastRadius = startRadii[startRadii.Count - 1];
                    for (int i = 0, loopTo = edgeIndices.Count - startRadii.Count; i < loopTo; i++)
                    {
                        startRadii.Add(lastRadius);
                    }
                }
            }
            // End radii are then matched to the start count, which now equals the edge count, so
            // one end radius of 0.5 for four edges becomes four entries of 0.5.
            if (startRadii.Count != endRadii.Count)
            {
                if (startRadii.Count < endRadii.Count)
                    endRadii.RemoveRange(startRadii.Count, endRadii.Count - startRadii.Count);
                else if (startRadii.Count > endRadii.Count)
                {
                    double lastRadius = endRadii[endRadii.Count - 1];
                    for (int i = 0, loopTo = startRadii.Count - endRadii.Count; i < loopTo; i++)
                    {
                        endRadii.Add(lastRadius);
                    }
                }
            }

            // The blend and rail integers are cast straight to the BlendType and RailType enums;
            // the three lists now give one radius pair per edge.
            results.Fillet = Rhino.Geometry.Brep.CreateFilletEdges(brep, edgeIndices, startRadii, endRadii, (BlendType)blendType, (RailType)railType, tolerance);

            return results;
        }

        // This is the method that actually does the work.
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (InPreSolve)
            {
                Brep brep = null; List<int> edges = new List<int>(); List<double> starts = new List<double>(), ends = new List<double>(); int blend = 1, rail = 1;
                double tol = 0.001;
                Task<SolveResults> task = null;
                // Every input except End Radii must be read; if any read fails, no task is started
                // and task stays null.
                if (DA.GetData(0, ref brep) && DA.GetDataList(1, edges) && DA.GetDataList(2, starts) && DA.GetData(4, ref blend) && DA.GetData(5, ref rail) && DA.GetData(6, ref tol))
                {
                    // A new list rather than the same one, since ComputeFillet edits start and end
                    // radii separately and a shared list would take both sets of changes.
                    if (!DA.GetDataList(3, ends))
                        ends = new List<double>(starts);

                    // The lambda captures this iteration's locals, so each task works on its own
                    // lists; CancelToken lets Grasshopper cancel tasks that have not started yet.
                    task = Task.Run(() =>
                    {
                        return ComputeFillet(brep, edges, starts, ends, blend, rail, tol);
                    } , CancelToken);
                }
                // Added even when null, so the list holds one entry per iteration.
                TaskList.Add(task);
                return;
            }

            SolveResults results;
            // Without a stored task result, the same inputs are read again and the fillet is
            // computed on this thread.
            if (!GetSolveResults(DA, out results))
            {
                Brep brep = null;
                if (!DA.GetData(0, ref brep))
                {
                    return;
                }

                List<int> edges = new List<int>();
                if (!DA.GetDataList(1, edges))
                {
                    return;
                }

                List<double> starts = new List<double>();
                if (!DA.GetDataList(2, starts))
                {
                    return;
                }

                List<double> ends = new List<double>();
                if (!DA.GetDataList(3, ends))
                {
                    ends = new List<double>(starts);
                }

                int blend = 1;
                if (!DA.GetData(4, ref blend))
                {
                    return;
                }

                int rail = 1;
                if (!DA.GetData(5, ref rail))
                {
                    return;
                }

                double tol = 0.001;
                if (!DA.GetData(6, ref tol))
                {
                    return;
                }

                results = ComputeFillet(brep, edges, starts, ends, blend, rail, tol);
            }
            if (results != null)
                DA.SetDataList(0, results.Fillet);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resource.FilletEdgesMulti;
            }
        }

        public class SolveResults
        {
            public Brep[] Fillet { get; set; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("288e7d8c-4b9b-4df0-9ff4-3e6edf978f7d"); }
        }
    }
}
