/*
 * A WPF window that, once loaded, sets its top-left corner to the mouse position read through
 * Windows Forms. It then shifts left and up by half its Width and Height, so the cursor lands at
 * its centre.
 */
using System.Windows;

namespace SpacePlanner
{
    public partial class RoomGen_RoomNameView : Window
    {
        public RoomGen_RoomNameView()
        {
            this.InitializeComponent();
            Loaded += OnRoomGen_RoomNameView_Loaded;
        }
        #region Mouse Position
        private void OnRoomGen_RoomNameView_Loaded(object sender, RoutedEventArgs e)
        {
            System.Drawing.Point cursorPos = System.Windows.Forms.Control.MousePosition;
            this.Left = cursorPos.X;
            this.Top = cursorPos.Y;

            this.Left -= this.Width / 2;
            this.Top -= this.Height / 2;
        }
        #endregion
    }
}
