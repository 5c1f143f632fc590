/*
 * Exercises the room name dialog's view model on its own. It checks when the OK command can run,
 * which depends on the typed name and on whether label visibility now differs from its previous
 * value. It also checks how choosing a room attribute fills in the new colour.
 */
using System.Drawing;
using Xunit;

namespace SpacePlanner.Tests
{
    /// <summary>Job 8, the room name dialog's rules that run without WPF.</summary>
    public class RoomNameViewModelTests
    {
        [Fact]
        public void OkIsEnabledByATypedNameOrAChangedVisibility()
        {
            // With visibility equal to its previous value and no name typed, OK stays disabled.
            var model = new RoomGen_RoomNameViewModel { IsLabelVisible = true, IsLabelVisible_prev = true };
            Assert.False(model.OKCommand.CanExecute(null));

            model.NewAttributeName = "Kitchen";
            Assert.True(model.OKCommand.CanExecute(null));

            model.NewAttributeName = "";
            // With the name cleared, turning visibility off, away from its previous true value,
            // flags a change and is enough on its own to enable OK.
            model.IsLabelVisible = false;
            Assert.True(model.IsLabelVisChanged);
            Assert.True(model.OKCommand.CanExecute(null));
        }

        [Fact]
        public void ChoosingANameCopiesItsColourAndClearingKeepsIt()
        {
            var model = new RoomGen_RoomNameViewModel();
            string changed = null;
            // Only the first property change raised is kept.
            model.PropertyChanged += (s, e) => changed = changed ?? e.PropertyName;

            model.SelectedRoomAttribute = new RoomAttribute("Bath", Color.SteelBlue);
            Assert.Equal("NewAttributeColor", changed);
            Assert.Equal(Color.SteelBlue, model.NewAttributeColor);

            // Setting the choice back to null leaves the copied colour in place.
            model.SelectedRoomAttribute = null;
            Assert.Equal(Color.SteelBlue, model.NewAttributeColor);
        }
    }
}
