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
    public enum UnitSystem { Millimeters, Centimeters, Meters, Inches, Feet }

    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180;
        public ObjectTable Objects { get; } = new ObjectTable();
        public GroupTable Groups { get; } = new GroupTable();
        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();
        public ViewTable Views { get; } = new ViewTable();

        static readonly Dictionary<UnitSystem, string> abbreviations = new Dictionary<UnitSystem, string>
        {
            { UnitSystem.Millimeters, "mm" }, { UnitSystem.Centimeters, "cm" }, { UnitSystem.Meters, "m" },
            { UnitSystem.Inches, "in" }, { UnitSystem.Feet, "ft" },
        };

        /// <summary>The model units' name or abbreviation (page units are not kept apart here).</summary>
        public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
        {
            string name = abbreviate ? abbreviations[ModelUnitSystem] : ModelUnitSystem.ToString().ToLowerInvariant();
            return capitalize ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
        }
    }
}

namespace Rhino.DocObjects
{
    public enum ObjectType { None, Point, Curve, Surface, Brep }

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
        public Guid IdOf(GeometryBase geometry) => objects.FirstOrDefault(o => o.Value == geometry && geometry != null).Key;
        public bool Select(Guid id) => objects.ContainsKey(id) && Selected.Add(id) | true;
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
        public InstanceDefinition Find(string name) => definitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Modify(InstanceDefinition definition, string newName, string newDescription, bool quiet)
        {
            if (!definitions.Contains(definition) || string.IsNullOrEmpty(newName)) return false;
            if (Find(newName) is InstanceDefinition other && other != definition) return false;
            definition.Name = newName;
            definition.Description = newDescription;
            return true;
        }
    }

    public class ViewTable
    {
        readonly List<RhinoView> views = new[] { "Top", "Front", "Right", "Perspective" }.Select(n => new RhinoView(n)).ToList();
        public RhinoView Find(string mainViewportName, bool compareCaptions) =>
            views.FirstOrDefault(v => string.Equals(v.ActiveViewport.Name, mainViewportName, StringComparison.OrdinalIgnoreCase));
    }
}
