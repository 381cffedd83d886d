/*
 * Checks that the plug-in loads with its metadata and that several utility components behave as
 * expected, each test solving components through TestHost and reading output 0 or the error
 * messages. Most tests solve a fresh component, while the Record Data tests reuse one instance
 * across solves to check the state it keeps between them.
 */
using System.Linq;
using Example;
using Grasshopper.Kernel;
using Xunit;

namespace Sasquatch.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void PluginLoadsWithEveryComponent()
        {
            Assert.True(Host.Load(typeof(SasquatchInfo).Assembly));
            Assert.Equal("Sasquatch", Host.Info.Name);
            Assert.NotNull(Host.Info.Description);
            Assert.NotNull(Host.Info.AuthorName);
            Assert.NotNull(Host.Info.Icon);
            Assert.NotNull(Grasshopper.Instances.ComponentServer.CategoryIcons["Sasquatch"]);
            // This count must change whenever a component is added to or removed from the plug-in.
            Assert.Equal(41, Host.Components.Count);
            Assert.All(Host.Components, c => Assert.NotEmpty(c.Params.Output));
            Assert.All(Host.Components, c => Assert.NotNull(c.Icon_24x24));
        }

        [Fact]
        public void NullGivesEmptyItems()
        {
            Assert.Equal(new object[] { null, null, null }, TestHost.Solve("Null", "3").Out(0));
        }

        [Fact]
        public void RemoveItemsFromEitherEnd()
        {
            Assert.Equal(new object[] { "1" }, TestHost.Solve("Remove Last Item", "1|2|3", "2").Out(0));
            Assert.Equal(new object[] { "3" }, TestHost.Solve("Remove First Item", "1|2|3", "2").Out(0));
            // Removing more items than the list holds gives an empty output, not an error.
            Assert.Empty(TestHost.Solve("Remove Last Item", "1|2", "5").Out(0));
            Assert.Empty(TestHost.Solve("Remove First Item", "1|2", "5").Out(0));
        }

        [Fact]
        public void FindAllItemsGivesEveryIndex()
        {
            Assert.Equal(new object[] { 0, 2 }, TestHost.Solve("Find All Items", "a|b|a", "a").Out(0));
        }

        [Fact]
        public void FindAllItemsNeverMatchesAnotherType()
        {
            var component = TestHost.Create("Find All Items");
            // Data is added straight to the inputs so that each item keeps its own type: an int, a
            // double, a string and a bool, searched for the int 1.
            foreach (var item in new object[] { 1, 1.0, "1", true }) component.Params.Input[0].AddVolatileData(item);
            component.Params.Input[1].AddVolatileData(1);
            component.ComputeData();
            // Only index 0 matches, because 1.0, "1" and true are other types even where their
            // values read as 1.
            Assert.Equal(new object[] { 0 }, component.Out(0));
        }

        [Fact]
        public void ASolveExceptionBecomesAnErrorMessage()
        {
            // The unbalanced pattern "(" makes the regex split throw. The trim component is
            // checked with its task pass on and off, since each pass must report the failure as a
            // single error.
            Assert.StartsWith("Solution exception:", TestHost.Solve("Text Regex Split", "abc", "(").RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
            foreach (bool useTasks in new[] { true, false })
                Assert.StartsWith("Solution exception:", TestHost.Solve("Fast Trim Curve with Breps", useTasks, "", "box 0,0,0 1,1,1").RuntimeMessages(GH_RuntimeMessageLevel.Error).Single());
        }

        [Fact]
        public void ReplaceTextAppliesEachPairToTheLastResult()
        {
            // Each pair works on the result of the last one: "abc" with a to b gives "bbc", then b
            // to c gives "ccc".
            Assert.Equal(new object[] { "ccc" }, TestHost.Solve("Replace Text List", "abc", "a|b", "b|c").Out(0));
            // The pair with an empty search text leaves "xbc" as it was.
            Assert.Equal(new object[] { "xbc" }, TestHost.Solve("Replace Text List", "abc", "a|", "x|y").Out(0));
        }

        [Fact]
        public void RegexSplitKeepsEmptyPieces()
        {
            Assert.Equal(new object[] { "a", "", "b" }, TestHost.Solve("Text Regex Split", "a,,b", ",").Out(0));
        }

        [Fact]
        public void RecordDataKeepsSuccessiveSolvesUntilReset()
        {
            var component = TestHost.Create("Record Data");
            Host.Solve(component, "1");
            Host.Solve(component, "2");
            Assert.Equal(new object[] { "1", "2" }, component.Out(0));
            // The extra true arguments reset the recording, which empties the output, so the next
            // solve starts a fresh list with "4".
            Host.Solve(component, "3", "true", "true");
            Assert.Empty(component.Out(0));
            Host.Solve(component, "4");
            Assert.Equal(new object[] { "4" }, component.Out(0));
        }

        [Fact]
        public void RecordDataWithoutFirstDataWaitsForTheNextUpdate()
        {
            var component = TestHost.Create("Record Data");
            // With the last argument false, the first recording solve outputs nothing. The value
            // is recorded only from the next solve on, and after the reset at "3" this waiting
            // starts again.
            Host.Solve(component, "1", "true", "false", "false");
            Assert.Empty(component.Out(0));
            Host.Solve(component, "2", "true", "false", "false");
            Assert.Equal(new object[] { "2" }, component.Out(0));
            Host.Solve(component, "3", "true", "true", "false");
            Host.Solve(component, "4", "true", "false", "false");
            Assert.Empty(component.Out(0));
            Host.Solve(component, "5", "true", "false", "false");
            Assert.Equal(new object[] { "5" }, component.Out(0));
        }
    }
}
