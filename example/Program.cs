// The example host: does Grasshopper's part for the plug-in. It loads the plug-in assembly as
// Grasshopper does, lists its components, or solves one on inputs typed on the command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Set by Load, from the single exported GH_AssemblyInfo type; Main prints it only after
        /// Load has returned true.
        /// </summary>
        public static GH_AssemblyInfo Info;
        /// <summary>
        /// Replaced by Load only after every PriorityLoad has proceeded. An Abort leaves the list
        /// as it was, which is empty on a first call.
        /// </summary>
        public static List<GH_Component> Components = new List<GH_Component>();

        /// <summary>Reads the assembly info, runs every PriorityLoad (an Abort stops loading),
        /// then creates each public component.</summary>
        public static bool Load(Assembly plugin)
        {
            // Activator.CreateInstance below needs a public parameterless constructor, so only
            // concrete exported types that have one are considered.
            var types = plugin.GetExportedTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).ToList();
            // Single throws when the assembly exports no assembly-info type, or more than one.
            Info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            // Priority loaders run before any component is created, and the first Abort stops
            // loading at once. Info is already set by then.
            foreach (var t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
                if (((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad() == GH_LoadingInstruction.Abort) return false;
            // Each component's constructor registers its inputs and outputs, so every listed
            // component already has its Params.
            Components = types.Where(t => typeof(GH_Component).IsAssignableFrom(t)).Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            return true;
        }

        /// <summary>
        /// A match on Name wins over one on NickName. If neither matches, First throws
        /// InvalidOperationException.
        /// </summary>
        public static GH_Component Find(string name) =>
            Components.FirstOrDefault(c => c.Name == name) ?? Components.First(c => c.NickName == name);

        /// <summary>Puts one argument into each input in order, then solves.</summary>
        public static GH_Component Solve(GH_Component component, params string[] args)
        {
            // The loop runs over the inputs, not the arguments, so extra arguments are ignored. A
            // missing argument or "-" leaves the input empty, and ComputeData then falls back to
            // the registered default or warns that a required input collected no data.
            for (int i = 0; i < component.Params.Input.Count; i++)
            {
                var input = component.Params.Input[i];
                // Clearing first stops items from an earlier Solve of the same component from
                // piling up.
                input.VolatileData.Clear();
                if (i >= args.Length || args[i] == "-") continue;
                // "|" separates items for one input. For example, "1|2|3" gives an Integer input
                // three items; on an item-access input that makes three iterations.
                foreach (var item in args[i].Split('|'))
                    input.AddVolatileData(Parse(input.TypeName, item.Trim()));
            }
            component.ComputeData();
            return component;
        }

        public static object Parse(string type, string text)
        {
            switch (type)
            {
                // The invariant culture makes "1.5" parse the same under every locale.
                case "Integer": return int.Parse(text, CultureInfo.InvariantCulture);
                case "Number": return double.Parse(text, CultureInfo.InvariantCulture);
                case "Boolean": return bool.Parse(text);
                case "Point": return Point(text);
                // A vector is written like a point. "1,0,0" minus the origin gives the vector
                // (1,0,0).
                case "Vector": return (Vector3d)(Point(text) - Point3d.Origin);
                // Two space-separated triples give the origin and then the normal. For example,
                // "0,0,0 0,0,1" is the world XY plane.
                case "Plane": var p = Points(text); return new Plane(p[0], p[1] - Point3d.Origin);
                case "Curve": return Curve(text);
                case "Surface": case "Brep": case "Geometry": return Geometry(type, text);
                // Any other type name, such as Text or Generic, gets the raw string.
                default: return text;
            }
        }

        static Point3d Point(string text)
        {
            // The text needs at least three comma-separated numbers with no spaces. Fewer throws,
            // and any beyond the third are ignored.
            var c = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(c[0], c[1], c[2]);
        }
        static List<Point3d> Points(string text) => text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Point).ToList();
        /// <summary>
        /// The polyline is closed only when the last point repeats the first.
        /// </summary>
        static Curve Curve(string text) => new Polyline(Points(text)).ToPolylineCurve();

        /// <summary>A box from two corners, a polyline extruded along a vector, or a flat face with
        /// holes; a geometry input takes bare points as a curve and adds what it gets to the document.</summary>
        static GeometryBase Geometry(string type, string text)
        {
            GeometryBase geometry;
            // For example, "box 0,0,0 2,1,1" gives the brep of the bounding box of both corners.
            // Any other text without " along " becomes either an open curve (Geometry only) or a
            // planar brep built from outlines separated by "/", and the first brep Rhino returns
            // is used.
            if (text.StartsWith("box "))
            {
                var corners = Points(text.Substring(4));
                geometry = Brep.CreateFromBox(new BoundingBox(corners));
            }
            else if (text.Contains(" along "))
            {
                var parts = text.Split(new[] { " along " }, StringSplitOptions.None);
                // For example, "0,0,0 1,0,0 along 0,0,2" extrudes that segment 2 units up. A Brep
                // input gets the surface converted, and the other types get the surface itself.
                var surface = Surface.CreateExtrusion(Curve(parts[0]), Point(parts[1]) - Point3d.Origin);
                geometry = type == "Brep" ? (GeometryBase)surface.ToBrep() : surface;
            }
            else if (type == "Geometry" && !text.Contains("/") && !new Polyline(Points(text)).IsClosed)
                geometry = Curve(text);
            else
                geometry = Brep.CreatePlanarBreps(text.Split('/').Select(Curve), RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)[0];
            // Only Geometry inputs are added to the active document, so only their wrapped values
            // can report a document id.
            if (type == "Geometry") RhinoDoc.ActiveDoc.Objects.Add(geometry);
            return geometry;
        }

        /// <summary>
        /// Numbers are written with the invariant culture, to match how Parse reads them.
        /// </summary>
        static string Show(object item) => item == null ? "<null>" : Convert.ToString(item, CultureInfo.InvariantCulture);

        /// <summary>
        /// With no arguments, Main lists the components; otherwise the first argument names a
        /// component by Name or NickName and the rest feed its inputs in order. Only an aborted
        /// load returns 1.
        /// </summary>
        public static int Main(string[] args)
        {
            if (!Load(typeof(Sasquatch.SasquatchInfo).Assembly))
            {
                Console.WriteLine("Loading was aborted.");
                return 1;
            }
            if (args.Length == 0)
            {
                Console.WriteLine("{0}: {1} (by {2})", Info.Name, Info.Description, Info.AuthorName);
                foreach (var c in Components)
                {
                    Console.WriteLine("{0} ({1}) [{2} > {3}]", c.Name, c.NickName, c.Category, c.SubCategory);
                    // Each input shows its type, access and optional flag, plus the first
                    // registered default when it has one.
                    foreach (var p in c.Params.Input)
                        Console.WriteLine("  in  {0} ({1}, {2}{3}){4}", p.Name, p.TypeName, p.Access, p.Optional ? ", optional" : "",
                            p.PersistentData.Count > 0 ? " = " + Show(p.PersistentData[0]) : "");
                }
                return 0;
            }
            var component = Solve(Find(args[0]), args.Skip(1).ToArray());
            foreach (var output in component.Params.Output)
            {
                Console.WriteLine("{0}:", output.Name);
                foreach (var item in output.VolatileData) Console.WriteLine("  " + Show(item));
            }
            // Runtime messages follow the outputs, grouped by level in the enum's order.
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (var message in component.RuntimeMessages(level)) Console.WriteLine("{0}: {1}", level, message);
            return 0;
        }
    }
}
