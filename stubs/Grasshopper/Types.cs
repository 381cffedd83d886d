// Stand-in for the host: Grasshopper's data wrappers (goo) and the conversions the plug-in asks
// for, written from the plug-in's calls.
using System;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool CastTo<Q>(out Q target);
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        Guid ReferenceID { get; }
    }

    public class GH_Goo<T> : IGH_GeometricGoo
    {
        public T Value { get; set; }
        public GH_Goo(T value) { Value = value; }

        public bool CastTo<Q>(out Q target)
        {
            target = Value is Q q ? q : default(Q);
            return Value is Q;
        }

        /// <summary>The id of the document object holding this geometry; empty when not referenced.</summary>
        public Guid ReferenceID => RhinoDoc.ActiveDoc.Objects.IdOf(Value as GeometryBase);
    }

    public class GH_ObjectWrapper : GH_Goo<object> { public GH_ObjectWrapper(object value) : base(value) { } }
    public class GH_Brep : GH_Goo<Brep> { public GH_Brep(Brep value) : base(value) { } }
    /// <summary>As in Grasshopper, a surface goo holds a one-face brep, so trims stay with it.</summary>
    public class GH_Surface : GH_Goo<Brep> { public GH_Surface(Brep value) : base(value) { } }

    public struct Complex { }
}

namespace Grasshopper.Kernel
{
    using Grasshopper.Kernel.Types;

    public enum GH_Conversion { Primary, Secondary, Both }

    public static class GH_Convert
    {
        public static bool ToCurve_Primary(object data, ref Curve curve) => Primary(data, ref curve);
        public static bool ToBrep_Primary(object data, ref Brep brep) => Primary(data, ref brep);
        public static bool ToCurve_Secondary(object data, ref Curve curve) => false;
        public static bool ToBrep_Secondary(object data, ref Brep brep)
        {
            if (!(Unwrap(data) is Surface surface)) return false;
            brep = surface.ToBrep();
            return true;
        }
        public static bool ToBrep(object data, ref Brep brep, GH_Conversion conversion)
        {
            return (conversion != GH_Conversion.Secondary && ToBrep_Primary(data, ref brep))
                || (conversion != GH_Conversion.Primary && ToBrep_Secondary(data, ref brep));
        }

        static bool Primary<T>(object data, ref T target) where T : class
        {
            if (!(Unwrap(data) is T value)) return false;
            target = value;
            return true;
        }

        static object Unwrap(object data)
        {
            switch (data)
            {
                case GH_Goo<object> g: return g.Value;
                case GH_Goo<Brep> b: return b.Value;
                default: return data;
            }
        }

        /// <summary>Converts an item as a parameter hands it to a component: goo to and from plain
        /// values, integers and numbers into each other, a one-face brep to a surface, a surface to
        /// a brep.</summary>
        internal static bool ToType(object item, Type type, out object value)
        {
            item = Unwrap(item);
            value = null;
            if (item == null) return false;
            if (type.IsInstanceOfType(item)) value = item;
            else if (type == typeof(GH_Brep) || type == typeof(GH_Surface))
            {
                if (ToType(item, typeof(Brep), out object brep))
                    value = type == typeof(GH_Brep) ? new GH_Brep((Brep)brep) : (object)new GH_Surface((Brep)brep);
            }
            else if (typeof(IGH_Goo).IsAssignableFrom(type))
                value = item is Brep b ? new GH_Brep(b) : (object)new GH_ObjectWrapper(item);
            else if (type == typeof(int) && item is double d) value = (int)Math.Round(d);
            else if (type == typeof(double) && item is int i) value = (double)i;
            else if (type == typeof(Brep) && item is Surface s) value = s.ToBrep();
            else if (type == typeof(Surface) && item is Brep one && one.Faces.Count == 1) value = one.Faces[0].UnderlyingSurface();
            return value != null && type.IsInstanceOfType(value);
        }
    }
}
