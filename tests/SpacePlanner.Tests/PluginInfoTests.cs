/*
 * Loads the plug-in assembly through the component server, as the host does. It checks the
 * library's name, author, id and description, and that the Layer Picker is among the exported
 * object types.
 */
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace SpacePlanner.Tests
{
    /// <summary>Job 13: what the host lists for the library when it loads the plug-in.</summary>
    public class PluginInfoTests
    {
        [Fact]
        public void HostListsTheLibraryAndItsObjects()
        {
            var server = new GH_ComponentServer(typeof(SpacePlannerInfo).Assembly);

            Assert.Equal("SpacePlanner", server.Library.Name);
            Assert.Equal("Jane Doe", server.Library.AuthorName);
            Assert.Equal("f58b9371-076c-4c3c-851e-b22181776904", server.Library.Id.ToString());
            Assert.StartsWith("This plugin streamlines", server.Library.Description);

            // The picker is built through its parameterless constructor from the type the server
            // found, and it sits in the primary exposure tier.
            var picker = (IGH_DocumentObject)System.Activator.CreateInstance(server.ObjectTypes.Single(t => t == typeof(Comp_LayerPicker)));
            Assert.Equal(GH_Exposure.primary, picker.Exposure);
        }
    }
}
