// Stand-in for the host: the part of Grasshopper's kernel that the plug-in calls, plus the few
// members the example host and the tests use to load components, set inputs and read results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Types;
using Rhino;

namespace Grasshopper
{
    public static class Instances
    {
        public static Kernel.GH_ComponentServer ComponentServer { get; } = new Kernel.GH_ComponentServer();
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary = 2, secondary = 4 }
    public enum GH_ParamAccess { item, list }
    /// <summary>
    /// Only Warning and Error exist in this stub; Grasshopper also has Remark and Blank, so Main
    /// never prints those levels.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }
    public enum GH_LoadingInstruction { Proceed, Abort }

    public class GH_ComponentServer
    {
        public Dictionary<string, Bitmap> CategoryIcons { get; } = new Dictionary<string, Bitmap>();
        public void AddCategoryIcon(string category, Bitmap icon) { CategoryIcons[category] = icon; }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public interface IGH_Param
    {
        bool Optional { get; set; }
    }

    /// <summary>A component's input or output: what it was registered with and the items it holds.</summary>
    public class GH_Param : IGH_Param
    {
        public string TypeName, Name, NickName;
        public GH_ParamAccess Access;
        public bool Optional { get; set; }
        /// <summary>The default given at registration (empty when none).</summary>
        public List<object> PersistentData { get; } = new List<object>();
        /// <summary>The items the host put in, or, on an output, the items the last solve set.</summary>
        public List<object> VolatileData { get; } = new List<object>();
        public void AddVolatileData(object item) { VolatileData.Add(item); }
        internal List<object> Items => VolatileData.Count > 0 ? VolatileData : PersistentData;
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public abstract class GH_DocumentObject
    {
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled, Checked = @checked };
            menu.Items.Add(item);
            return item;
        }
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        public string Name, NickName, Category, SubCategory;
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        /// <summary>
        /// A plain list of event names in this stub; Grasshopper records undo events into the
        /// document's undo server.
        /// </summary>
        public List<string> UndoRecords { get; } = new List<string>();
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        /// <summary>
        /// The description argument is dropped here, unlike Grasshopper's component, which keeps it
        /// as the component's Description.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Category = category; SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        protected virtual void ValuesChanged() { }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
        public virtual bool Write(GH_IO.Serialization.GH_IWriter writer) => true;
        public virtual bool Read(GH_IO.Serialization.GH_IReader reader) => true;

        public static double DocumentTolerance() => RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        public static double DocumentAngleTolerance() => RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        }
        public void RecordUndoEvent(string name) { UndoRecords.Add(name); }
        /// <summary>
        /// In this stub, recompute solves this component at once and synchronously; Grasshopper
        /// expires it and schedules a new solution of the whole document.
        /// </summary>
        public void ExpireSolution(bool recompute) { if (recompute) ComputeData(); }

        /// <summary>Solves the component on the items its inputs hold, as Grasshopper does.</summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (var output in Params.Output) output.VolatileData.Clear();
            foreach (var input in Params.Input.Where(p => !p.Optional && p.Items.Count == 0))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.NickName + " failed to collect data");
                return;
            }
            // Only item-access inputs count toward the iteration count here, and data trees are
            // not modelled. For example, inputs holding 3 and 1 items give 3 iterations, with the
            // single item reused in each.
            int iterations = Math.Max(1, Params.Input.Where(p => p.Access == GH_ParamAccess.item).Select(p => p.Items.Count).DefaultIfEmpty(1).Max());
            BeforeSolveInstance();
            SolveIterations(iterations);
            AfterSolveInstance();
        }

        /// <summary>An exception thrown while an iteration solves becomes an Error message, and the
        /// solve goes on.</summary>
        internal virtual void SolveIterations(int iterations)
        {
            for (int i = 0; i < iterations; i++)
                try { SolveInstance(new GH_DataAccess(this, i)); }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.GetBaseException().Message); }
        }

        public abstract class GH_ParamManager
        {
            readonly List<GH_Param> parameters;
            internal GH_ParamManager(List<GH_Param> parameters) { this.parameters = parameters; }
            public IGH_Param this[int index] => parameters[index];

            int Add(string type, string name, string nickname, GH_ParamAccess access, object @default)
            {
                var param = new GH_Param { TypeName = type, Name = name, NickName = nickname, Access = access };
                if (@default != null) param.PersistentData.Add(@default);
                parameters.Add(param);
                return parameters.Count - 1;
            }
            /// <summary>
            /// Every description argument is ignored in this stub, whereas Grasshopper stores it on
            /// the parameter.
            /// </summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? @default = null) => Add("Integer", name, nickname, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? @default = null) => Add("Number", name, nickname, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? @default = null) => Add("Boolean", name, nickname, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default = null) => Add("Text", name, nickname, access, @default);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic", name, nickname, access, null);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", name, nickname, access, null);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Vector", name, nickname, access, null);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Plane? @default = null) => Add("Plane", name, nickname, access, @default);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Curve", name, nickname, access, null);
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Surface", name, nickname, access, null);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Brep", name, nickname, access, null);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Geometry", name, nickname, access, null);
        }
        public class GH_InputParamManager : GH_ParamManager { internal GH_InputParamManager(List<GH_Param> p) : base(p) { } }
        public class GH_OutputParamManager : GH_ParamManager { internal GH_OutputParamManager(List<GH_Param> p) : base(p) { } }
    }

    public abstract class GH_TaskCapableComponent<T> : GH_Component
    {
        protected GH_TaskCapableComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>Whether the solve runs as a task pass and a result pass; off solves inline.</summary>
        public bool UseTasks { get; set; } = true;
        protected bool InPreSolve { get; private set; }
        protected List<System.Threading.Tasks.Task<T>> TaskList { get; } = new List<System.Threading.Tasks.Task<T>>();
        /// <summary>
        /// Always None here, so a task never sees cancellation; in Grasshopper the token is
        /// cancelled when the solution is aborted.
        /// </summary>
        protected System.Threading.CancellationToken CancelToken => System.Threading.CancellationToken.None;

        internal override void SolveIterations(int iterations)
        {
            TaskList.Clear();
            if (UseTasks)
            {
                InPreSolve = true;
                base.SolveIterations(iterations);
                InPreSolve = false;
            }
            base.SolveIterations(iterations);
            TaskList.Clear();
        }

        protected bool GetSolveResults(IGH_DataAccess DA, out T result)
        {
            result = default(T);
            var task = DA.Iteration < TaskList.Count ? TaskList[DA.Iteration] : null;
            if (task == null) return false;
            result = task.Result;
            return true;
        }
    }

    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component component;
        public int Iteration { get; }
        public GH_DataAccess(GH_Component component, int iteration) { this.component = component; Iteration = iteration; }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = component.Params.Input[index].Items;
            if (items.Count == 0) return false;
            if (!GH_Convert.ToType(items[Math.Min(Iteration, items.Count - 1)], typeof(T), out object value)) return false;
            destination = (T)value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var items = component.Params.Input[index].Items;
            foreach (var item in items)
                list.Add(GH_Convert.ToType(item, typeof(T), out object value) ? (T)value : default(T));
            return items.Count > 0;
        }

        public bool SetData(int index, object data)
        {
            component.Params.Output[index].VolatileData.Add(data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            if (data != null)
                foreach (var item in data) SetData(index, item);
            return true;
        }
    }
}
