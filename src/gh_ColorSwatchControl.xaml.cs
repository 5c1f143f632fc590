/*
 * A WPF UserControl that hosts the Grasshopper Windows Forms colour swatch inside winFormsHost and
 * keeps it in step with the GHColour dependency property. When the user picks a colour in the
 * swatch, it is written to GHColour. Changes to GHColour, including those made through bindings,
 * reach the swatch through OnColourChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using Color = System.Drawing.Color;

namespace SpacePlanner
{
    public partial class gh_ColorSwatchControl : UserControl
    {
        // Using a DependencyProperty as the backing store for GHColour.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ColourProperty =
            DependencyProperty.Register("GHColour", typeof(Color), typeof(gh_ColorSwatchControl),
                                        new PropertyMetadata(Color.White, OnColourChanged));

        private Grasshopper.GUI.GH_ColourSwatchControl _swatchControl;
        public Color GHColour
        {
            get { return (Color)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }
        public gh_ColorSwatchControl()
        {
            InitializeComponent();
            _swatchControl = new Grasshopper.GUI.GH_ColourSwatchControl();
            winFormsHost.Child = _swatchControl;
            // Seeds the swatch with the current GHColour, which is the registered default of White
            // unless a value has already been set.
            _swatchControl.Colour = GHColour;
            _swatchControl.ColourChanged += (sender, args) =>
            {
                this.GHColour = _swatchControl.Colour;
            };
        }

        private static void OnColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is gh_ColorSwatchControl ctrl)
            {
                // An empty colour is ignored, so the swatch keeps the colour it showed before.
                if (e.NewValue is Color newColour && !newColour.IsEmpty)
                {
                    ctrl._swatchControl.Colour = newColour;
                }

            }
        }
    }
}
