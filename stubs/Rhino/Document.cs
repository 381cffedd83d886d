// Stand-in for the host: the Rhino document the plug-in reads and changes (units, tolerances,
// objects, selection, groups, block definitions, views), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem { Millimeters, Inches }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180;
        public ObjectTable Objects { get; } = new ObjectTable();
        public GroupTable Groups { get; } = new GroupTable();
        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();
        public ViewTable Views { get; } = new ViewTable();

        /// <summary>The model units' name or abbreviation (page units and singular names are not
        /// kept apart here).</summary>
        public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
        {
            string name = abbreviate ? (ModelUnitSystem == UnitSystem.Millimeters ? "mm" : "in") : ModelUnitSystem.ToString().ToLowerInvariant();
            return capitalize ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
        }
    }
}

namespace Rhino.DocObjects
{
    /// <summary>
    /// The numbers differ from Rhino's, where Curve, Surface and Brep are the bit flags 4, 8 and
    /// 16, so this enum cannot be combined as flags.
    /// </summary>
    public enum ObjectType { None, Curve, Surface, Brep }

    public class ObjectTable
    {
        readonly Dictionary<Guid, GeometryBase> objects = new Dictionary<Guid, GeometryBase>();
        public HashSet<Guid> Selected { get; } = new HashSet<Guid>();

        public Guid Add(GeometryBase geometry)
        {
            var id = Guid.NewGuid();
            objects.Add(id, geometry);
            return id;
        }
        /// <summary>The id the geometry was added under; empty when it was not added.</summary>
        public Guid IdOf(GeometryBase geometry) => objects.FirstOrDefault(o => o.Value == geometry && geometry != null).Key;
        public bool Select(Guid id)
        {
            if (!objects.ContainsKey(id)) return false;
            Selected.Add(id);
            return true;
        }
        public int UnselectAll()
        {
            int count = Selected.Count;
            Selected.Clear();
            return count;
        }
    }

    public class GroupTable
    {
        public List<List<Guid>> Members { get; } = new List<List<Guid>>();
        public int Add(IEnumerable<Guid> ids)
        {
            Members.Add(ids.ToList());
            return Members.Count - 1;
        }
    }

    public class InstanceDefinition
    {
        public string Name { get; internal set; }
        public string Description { get; internal set; }
    }

    public class InstanceDefinitionTable
    {
        readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();
        public InstanceDefinition Add(string name, string description)
        {
            var definition = new InstanceDefinition { Name = name, Description = description };
            definitions.Add(definition);
            return definition;
        }
        public InstanceDefinition Find(string name) => definitions.FirstOrDefault(d => d.Name == name);
        public bool Modify(InstanceDefinition definition, string newName, string newDescription, bool quiet)
        {
            if (!definitions.Contains(definition)) return false;
            definition.Name = newName;
            definition.Description = newDescription;
            return true;
        }
    }

    public class ViewTable
    {
        /// <summary>
        /// The stub has only these four views, so Find returns null for any other viewport name.
        /// </summary>
        readonly List<RhinoView> views = new[] { "Top", "Front", "Right", "Perspective" }.Select(n => new RhinoView(n)).ToList();
        /// <summary>A view's caption is its viewport's name, so both ways of finding compare that.</summary>
        public RhinoView Find(string mainViewportName, bool compareCaptions) =>
            views.FirstOrDefault(v => v.ActiveViewport.Name == mainViewportName);
    }
}
