using System.Linq;
using Grasshopper.Kernel.Data;
using Xunit;

namespace SpacePlanner.Tests
{
    public class LayerPickerTests
    {
        [Fact]
        public void PlacedPickerListsEveryLayerWithSublayersUnderTheirParent()
        {
            using (var host = new Host())
            {
                host.Layer("Walls");
                host.Layer("Walls::Inner");
                host.Layer("Walls::Outer");
                host.Layer("Furniture");
                var picker = host.Place(new Comp_LayerPicker());
                host.Canvas.Refresh();

                var rows = picker.LayerDataTree.Select(l => (l.LayerName, l.IndentMultiplier)).ToList();
                Assert.Equal(new[] { ("Walls", 0), ("Inner", 1), ("Outer", 1), ("Furniture", 0) }, rows);
            }
        }
    }
}
