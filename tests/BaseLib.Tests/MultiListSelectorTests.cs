/*
 * Checks how a MultiListSelectorControl sorts columns into five groups: SelectExact takes one type
 * code per column, SelectHeuristic guesses from the names, and SetSelected moves a column between
 * groups. The sub-parameter factories passed to Init build each group's sub-parameters from the
 * names now in that group.
 */
using System;
using BaseLib.Forms;
using BaseLibS.Param;
using Xunit;

namespace BaseLib.Tests
{
    public class MultiListSelectorTests
    {
        private static readonly string[] groups = { "Main", "Numerical", "Categorical", "Text", "Multi-numerical" };

        [Fact]
        public void SelectExactPutsEachColumnIntoTheGroupOfItsType()
        {
            using (MultiListSelectorControl c = new MultiListSelectorControl())
            {
                string[] names = { "A", "B", "Score", "Reverse", "Id", "Peaks" };
                // Only group 0 gets a factory and the others get null; the last assertion shows a
                // null factory gives an empty sub-parameter list.
                c.Init(names, groups, new Func<string[], Parameters>[] { s => new Parameters(new StringParam("Names", string.Join(";", s))), null, null, null, null });
                FormUtils.SelectExact(names, new[] { "E", "E", "N", "C", "Text", "M" }, c);
                Assert.Equal(new[] { 0, 1 }, c.GetSelectedIndices(0));
                Assert.Equal(new[] { 2 }, c.GetSelectedIndices(1));
                Assert.Equal(new[] { 3 }, c.GetSelectedIndices(2));
                Assert.Equal(new[] { 4 }, c.GetSelectedIndices(3));
                Assert.Equal(new[] { 5 }, c.GetSelectedIndices(4));
                // Selecting column 1 in group 3 also takes it out of group 0, so the Main factory
                // then sees only "A".
                c.SetSelected(3, 1, true);
                Assert.Equal(new[] { 0 }, c.GetSelectedIndices(0));
                Assert.Equal(new[] { 1, 4 }, c.GetSelectedIndices(3));
                Assert.Equal("A", c.GetSubParameterValues()[0][0].GetParam<string>("Names").Value);
                Assert.Empty(c.GetSubParameterValues()[1]);
            }
        }

        [Fact]
        public void SelectHeuristicGuessesGroupsFromNames()
        {
            using (MultiListSelectorControl c = new MultiListSelectorControl())
            {
                string[] names = { "Name", "Intensity A", "B", "Score", "Reverse", "Protein IDs" };
                c.Init(names, groups, null);
                FormUtils.SelectHeuristic(names, c);
                Assert.Equal(new[] { 1, 2 }, c.GetSelectedIndices(0));
                Assert.Equal(new[] { 3 }, c.GetSelectedIndices(1));
                Assert.Equal(new[] { 4 }, c.GetSelectedIndices(2));
                Assert.Equal(new[] { 0, 5 }, c.GetSelectedIndices(3));
            }
        }
    }
}
