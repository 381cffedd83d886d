using System;
using System.Collections.Generic;
using Example;
using Grasshopper.Kernel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sasquatch.Tests
{
    /// <summary>Loads the plug-in as the example host does and solves fresh components with it.</summary>
    static class TestHost
    {
        static TestHost() { Host.Load(typeof(SasquatchInfo).Assembly); }

        public static GH_Component Create(string name) => (GH_Component)Activator.CreateInstance(Host.Find(name).GetType());

        public static GH_Component Solve(string name, params string[] args) => Host.Solve(Create(name), args);

        /// <summary>Solves a task-capable component with its task pass on or off.</summary>
        public static GH_Component Solve(string name, bool useTasks, params string[] args)
        {
            var component = Create(name);
            component.GetType().GetProperty("UseTasks").SetValue(component, useTasks);
            return Host.Solve(component, args);
        }

        public static List<object> Out(this GH_Component component, int output) => component.Params.Output[output].VolatileData;
    }
}
