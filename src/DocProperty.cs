/*
 * Captures a Rhino document's tolerances, base plane, area-unit label and a default dimension
 * style so other code can read them from one object, next to static defaults shared by every
 * instance. Both constructors copy the document's absolute and angle tolerances once, so later
 * changes to the document's settings are not seen until a new instance is built.
 * GetDefaultDimStyle builds a template style from the Grasshopper standard font, and GetDimStyle
 * hands out copies of that template with a chosen text height. GetDocUnit turns the model unit
 * system into a short area-unit text.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;

namespace SpacePlanner
{
    public class DocProperty
    {
        private RhinoDoc _doc;
        /// <summary>
        /// Starts as world XY unless the second constructor supplies a plane; afterwards it changes
        /// only through SetNewBasePlane.
        /// </summary>
        private Plane _basePlane;

        /// <summary>
        /// These static values belong to the type, not to any document, so every instance and any
        /// code reading them directly sees the same values; they are separate from the
        /// document-derived tolerance properties below.
        /// </summary>
        public static double DEFAULTTOLERANCE = 0.001;
        public static string USERDATALAYERNAME = "!-SP User Data (Do not Modify)-!";
        public static string BAKELAYERNAME = "!-SP GH Output-!";
        public static Plane DEFAULTPLANE = Plane.WorldXY;
        public static double DEFAULTTHICKNESS = 0.5;
        public static double DEFAULTTABLETEXTHEIGHT = 0.5;
        public static double DEFAULTLABELHEIGHT = 0.5;
        /// <summary>
        /// Replaces the base plane without any check and returns true in every case; tolerances,
        /// units and the dimension style are left as they are.
        /// </summary>
        public bool SetNewBasePlane(Plane plane) { _basePlane = plane; return true; }
        public Plane BasePlane { get { return _basePlane; } }
        public DimensionStyle DefaultDimStyle { get; private set; }
        /// <summary>
        /// Field initializers run before constructor bodies, so this font is already set when
        /// either constructor calls GetDefaultDimStyle.
        /// </summary>
        private System.Drawing.Font SystemFont = Grasshopper.Kernel.GH_FontServer.Standard;
        public string DocUnit { get; private set; }
        public RhinoDoc Doc { get { return _doc; } }
        public double ModelAbsTolerance { get; private set; }
        public double ModelAngleToleranceRadians { get; private set; }
        public double ModelAngleToleranceDegrees { get; private set; }
        /// <summary>
        /// Holds 3 degrees in radians: 3 × π / 180 ≈ 0.0524.
        /// </summary>
        public double AcuteAngleRadians { get; private set; }

        /// <summary>
        /// Uses world XY as the base plane and otherwise takes the same snapshot as the
        /// two-argument constructor.
        /// </summary>
        public DocProperty(RhinoDoc doc)
        {
            _doc = doc;
            _basePlane = Plane.WorldXY;
            // Read once here; changing the document's tolerance later does not update this
            // instance.
            ModelAbsTolerance = _doc.ModelAbsoluteTolerance;
            ModelAngleToleranceRadians = _doc.ModelAngleToleranceRadians;
            ModelAngleToleranceDegrees = _doc.ModelAngleToleranceDegrees;
            DefaultDimStyle = GetDefaultDimStyle();
            AcuteAngleRadians = 3.0 * Math.PI / 180;
            DocUnit = GetDocUnit(_doc);
        }

        public DocProperty(RhinoDoc doc, Plane basePlane)
        {
            _doc = doc;
            _basePlane = basePlane;
            ModelAbsTolerance = _doc.ModelAbsoluteTolerance;
            ModelAngleToleranceRadians = _doc.ModelAngleToleranceRadians;
            ModelAngleToleranceDegrees = _doc.ModelAngleToleranceDegrees;
            AcuteAngleRadians = 3.0 * Math.PI / 180;
            DefaultDimStyle = GetDefaultDimStyle();
            DocUnit = GetDocUnit(_doc);
        }

        /// <summary>
        /// Returns an area label for the given document's model unit system, for example Feet gives
        /// "SF", Meters gives "m2" and Inches gives "sqin". Units without a dedicated abbreviation,
        /// including None, CustomUnits and Unset, get the generic text "square". The parameter is
        /// read instead of the stored document, so any document may be passed.
        /// </summary>
        public string GetDocUnit(RhinoDoc doc)
        {
            string unit = "";
            string areaUnit = "square";
            switch (doc.ModelUnitSystem)
            {
                case UnitSystem.None:
                    unit = areaUnit;
                    break;
                case UnitSystem.Angstroms:
                    unit = areaUnit;
                    break;
                case UnitSystem.Nanometers:
                    unit = areaUnit;
                    break;
                case UnitSystem.Microns:
                    unit = areaUnit;
                    break;
                case UnitSystem.Millimeters:
                    unit = "mm2";
                    break;
                case UnitSystem.Centimeters:
                    unit = "cm2";
                    break;
                case UnitSystem.Decimeters:
                    unit = "dm2";
                    break;
                case UnitSystem.Meters:
                    unit = "m2";
                    break;
                case UnitSystem.Dekameters:
                    unit = areaUnit;
                    break;
                case UnitSystem.Hectometers:
                    unit = areaUnit;
                    break;
                case UnitSystem.Kilometers:
                    unit = "km2";
                    break;
                case UnitSystem.Megameters:
                    unit = areaUnit;
                    break;
                case UnitSystem.Gigameters:
                    unit = areaUnit;
                    break;
                case UnitSystem.Microinches:
                    unit = areaUnit;
                    break;
                case UnitSystem.Mils:
                    unit = areaUnit;
                    break;
                case UnitSystem.Inches:
                    unit = "sqin";
                    break;
                case UnitSystem.Feet:
                    unit = "SF";
                    break;
                case UnitSystem.Yards:
                    unit = "yd2";
                    break;
                case UnitSystem.Miles:
                    unit = "mi2";
                    break;
                case UnitSystem.PrinterPoints:
                    unit = areaUnit;
                    break;
                case UnitSystem.PrinterPicas:
                    unit = areaUnit;
                    break;
                case UnitSystem.NauticalMiles:
                    unit = areaUnit;
                    break;
                case UnitSystem.AstronomicalUnits:
                    unit = areaUnit;
                    break;
                case UnitSystem.LightYears:
                    unit = areaUnit;
                    break;
                case UnitSystem.Parsecs:
                    unit = areaUnit;
                    break;
                case UnitSystem.CustomUnits:
                    unit = areaUnit;
                    break;
                case UnitSystem.Unset:
                    unit = areaUnit;
                    break;
                // An enum value not listed above keeps the initial assignment.
                default:
                    break;
            }
            return unit;
        }

        /// <summary>
        /// Duplicates the template so setting the text height leaves the shared DefaultDimStyle
        /// untouched; DefaultDimStyle must already be set, which both constructors do before
        /// returning.
        /// </summary>
        public DimensionStyle GetDimStyle(double textHeight)
        {
            DimensionStyle newDimStyle = DefaultDimStyle.Duplicate();
            newDimStyle.TextHeight = textHeight;
            return newDimStyle;
        }
        /// <summary>
        /// Builds a new style on each call rather than reading one from the document's style table;
        /// only the family name of the Grasshopper standard font is carried over.
        /// </summary>
        public DimensionStyle GetDefaultDimStyle()
        {
            var dimStyle = new DimensionStyle();
            var font = new Rhino.DocObjects.Font(SystemFont.FontFamily.Name);
            dimStyle.Font = font;
            dimStyle.DimensionScale = 1.0;
            dimStyle.TextHorizontalAlignment = TextHorizontalAlignment.Center;
            dimStyle.TextVerticalAlignment = TextVerticalAlignment.Middle;
            dimStyle.DrawForward = true;
            dimStyle.TextOrientation = TextOrientation.InPlane;
            // Where a text mask is drawn, it takes the viewport background colour.
            dimStyle.MaskColorSource = DimensionStyle.MaskType.BackgroundColor;
            return dimStyle;
        }
    }
}
