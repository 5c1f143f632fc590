/*
 * Models a room: a planar region bounded by walls, filled with a hatch and labelled with its
 * attribute name and area. The main constructor builds the hatch from the region curves, finds a
 * label point and adds the room's id to the attribute's subscriber list. It then creates the label
 * text and the hatch goo in the attribute's colours. SetRoomAttribute moves that subscription to
 * another attribute and refreshes the label text and colours. The label-moving methods re-run
 * TestLabelInsideRegion to decide whether a leader line is shown. Transform, Morph and
 * DuplicateGeometry are not supported and return null.
 */
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using System;
using System.Linq;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Runtime;

namespace SpacePlanner
{
    public class GH_Room : GH_GeometricGoo<GH_Room>
    {
        //Data Members
        private int _roomIndex;
        private string _unit;
        private double _area;
        /// <summary>
        /// The initial label text is joined with "\n", while GetRoomLabelString uses "\r\n".
        /// </summary>
        private string _labelString;
        private Point3d _roomOrigin;
        /// <summary>
        /// False after the parameterless constructor and when the hatch cannot be built. In both
        /// cases the label and hatch goo stay null, so members that read them must not be used.
        /// </summary>
        private bool _isValid;
        private string _isValidWhynot;
        private DocProperty _docProperty;
        private Plane _basePlane;
        private Hatch _hatch;
        private RoomAttribute _roomAttribute;
        private Guid _roomId;




        /// <summary>
        /// The attribute and label edits set these to true, and they are never reset here; the
        /// constructor starts both at false.
        /// </summary>
        public bool RoomAttributeChanged { get; private set; }
        public bool LabelOriginChanged { get; private set; }


        //Readonly Properties
        public RoomAttribute RM_Attribute
        {
            get 
            {
                return _roomAttribute;
            }
        }
        public GH_Hatch RM_Hatch { get; private set; }
        public GH_TextEntity RM_Label { get; private set; }
        public int RegionIndex { get; private set; }
        public int RM_Index
        {
            get
            {
                return _roomIndex;
            }
        }
        public Guid RM_Id
        {
            get 
            {
                return _roomId;
            }
        }
        public Plane BasePlane
        {
            get
            {
                return _basePlane;
            }
        }
        public Point3d RM_RoomOrigin
        {
            get
            {
                return _roomOrigin;
            }
        }
        public Point3d RM_LabelOrigin
        {
            get 
            {
                return RM_Label.Value.Plane.Origin;      
            }
        }
        /// <summary>
        /// Offset from the computed room origin to the label's plane origin. It is zero while the
        /// label still sits where the constructor placed it.
        /// </summary>
        public Vector3d RM_LabelTranslation
        {
            get
            {
                return RM_LabelOrigin - RM_RoomOrigin;
            }
        }
        public Curve[] RoomRegion { get; private set; }
        /// <summary>
        /// Leader from the room origin to the label; IsLeaderVisible says whether it should be
        /// shown.
        /// </summary>
        public Line GetLabelLeader
        {
            get
            {
                return new Line(RM_RoomOrigin, RM_LabelOrigin);
            }
        }
        public List<GH_Wall> BoundWalls { get; private set; }
        public double RM_Area
        {
            get
            {
                return _area;
            }
        }

        //Preview Properties
        public Guid DataPointID { get; set; }
        public bool IsLabelVisible { get; set; }
        public bool IsLeaderVisible { get; private set; }






        public void SetNewRoomIndex(int index)
        {
            _roomIndex = index;
        }

        /// <summary>
        /// Region curve 0 acts as the outer boundary and later curves as holes. The leader is
        /// hidden only when the label origin is strictly inside curve 0 and not inside or on any
        /// hole. Example: a label lying exactly on the outer edge is Coincident, not Inside, so the
        /// leader stays visible. Containment is tested in the base plane within the model's
        /// absolute tolerance.
        /// </summary>
        public void TestLabelInsideRegion()
        {
            IsLeaderVisible = true;
            double tolerance = _docProperty.ModelAbsTolerance;
            if (RoomRegion[0].Contains(RM_LabelOrigin, _basePlane, tolerance) == PointContainment.Inside)
            {
                IsLeaderVisible = false;
                for (int i = 1; i < RoomRegion.Length; i++)
                {
                    if (RoomRegion[i].Contains(RM_LabelOrigin, _basePlane, tolerance) != PointContainment.Outside)
                    {
                        IsLeaderVisible = true;
                    }
                }
            }
        }
        /// <summary>
        /// Returns false for null, for the attribute already held (compared with ==), or when this
        /// room's id is missing from the old attribute's subscribers. In those cases the room is
        /// left unchanged. On success the id moves to the new attribute, the label text is
        /// rewritten if it differs, and both colour overrides take the new attribute's colours.
        /// </summary>
        public bool SetRoomAttribute(RoomAttribute newAttribute)
        {
            if (newAttribute == null)
            {
                return false;
            }
            if (this.RM_Attribute == newAttribute)
            {
                return false;
            }

            bool removedSuccess = _roomAttribute.SubscriberIdList.Remove(_roomId);
            if (!removedSuccess)
            {
                RhinoApp.WriteLine("FATAL ERROR, Subscriber Index is not found");
                return false;
            }
            if (!RoomAttributeChanged)
            {
                RoomAttributeChanged = true;
            }

            newAttribute.SubscriberIdList.Add(_roomId);
            _roomAttribute = newAttribute;

            //update room Label String
            string newLabelString = GetRoomLabelString();
            if (RM_Label.Value.PlainText != newLabelString)
            {
                RM_Label.Value.PlainText = GetRoomLabelString();
                RM_Label.UpdateBoundingBox();
            }
            //update hatch color and text color
            RM_Hatch.OverwriteColor(true, _roomAttribute.AttributeColor, RM_Hatch.BoundColor);
            RM_Label.OverwriteColor(true, _roomAttribute.LabelColor);

            return true;
        }

        /// <summary>
        /// Each label edit here and below sets LabelOriginChanged and re-runs
        /// TestLabelInsideRegion, so IsLeaderVisible follows the label's new place.
        /// </summary>
        public void DragLabel(Vector3d vector)
        {
            if (!LabelOriginChanged)
            {
                LabelOriginChanged = true;
            }
            RM_Label.Transform(Rhino.Geometry.Transform.Translation(vector));
            TestLabelInsideRegion();
        }
        public bool SetLabelOrigin(Point3d newLabelOrigin)
        {
            RM_Label.SetNewOrigin(newLabelOrigin);
            if (!LabelOriginChanged)
            {
                LabelOriginChanged = true;
            }
            TestLabelInsideRegion();
            return true;
        }
        public bool TranslateLabelOrigin(Vector3d translation)
        {
            RM_Label.TranslateOrigin(translation);
            if (!LabelOriginChanged)
            {
                LabelOriginChanged = true;
            }
            TestLabelInsideRegion();
            return true;
        }

        /// <summary>
        /// Uses the area stored at construction rather than recomputing it. Example: name "Office",
        /// area 25 and unit "m" give "Office\r\n25 m".
        /// </summary>
        public string GetRoomLabelString()
        {
            return _roomAttribute.AttributeName + "\r\n" + _area.ToString() + " " + _unit;
        }
        /// <summary>
        /// Rounds to the nearest whole number; Math.Round rounds half to even, so 12.5 gives 12.
        /// The result is returned but not stored in _area.
        /// </summary>
        public double GetRoomArea()
        {
            return Math.Round(AreaMassProperties.Compute(_hatch).Area);
        }
        /// <summary>
        /// Uses the same rule as TestLabelInsideRegion for any point: strictly inside curve 0 and
        /// not inside or on any later curve. It returns false at the first hole that holds the
        /// point.
        /// </summary>
        public bool Contains(Point3d point)
        {
            bool insideOne = false;
            if (RoomRegion[0].Contains(point, _basePlane, _docProperty.ModelAbsTolerance) == PointContainment.Inside)
            {
                insideOne = true;
                for (int i = 1; i < RoomRegion.Length; i++)
                {
                    if (RoomRegion[i].Contains(point, _basePlane, _docProperty.ModelAbsTolerance) != PointContainment.Outside)
                    {
                        insideOne = false;
                        return insideOne;
                    }
                }       
            }
            return insideOne;
        }


        /// <summary>
        /// All fields keep their defaults, so IsValid is false and RM_Label and RM_Hatch are null.
        /// </summary>
        public GH_Room()
        {
            return;
        }

        public GH_Room(List<GH_Wall> boundWall, Curve[] region, RoomAttribute roomAttribute, double labelHeight, DocProperty docProperty)
        {
            _roomId = Guid.NewGuid();
            IsLeaderVisible = false;
            BoundWalls = boundWall;
            RoomRegion = region;
            _docProperty = docProperty;
            _basePlane = docProperty.BasePlane;
            // Hatch.Create gets pattern index 0, rotation 0 and scale 0, with a tolerance of 1.5
            // times the model absolute tolerance. Any result other than exactly one hatch makes
            // the room invalid and returns before the attribute, label and hatch goo are set.
            Hatch[] hatchs = Hatch.Create(region, 0, 0, 0, _docProperty.ModelAbsTolerance * 1.5);//this actually returns null when it fails
            if (hatchs == null || hatchs.Length != 1) 
            {
                _isValid = false;
                RhinoApp.WriteLine("@-Room Hatch Calculation Failed");
                return;
            }
            _hatch = hatchs[0];
            _isValid = true;
            _isValidWhynot = string.Empty;

            //Closed Data, initalized by aregument
            RoomAttributeChanged = false;
            LabelOriginChanged = false; ;
            _roomOrigin = PolylinePole.FindLabelPointFromRegionCurves(docProperty.Doc, region);
            // This subscription is what lets SetRoomAttribute later find and remove the id from
            // the old attribute.
            roomAttribute.SubscriberIdList.Add(this._roomId);
            _roomAttribute = roomAttribute;

            //Calculated data, initalized by aregument
            _area = (Math.Round(AreaMassProperties.Compute(_hatch).Area));
            _unit = docProperty.DocUnit;
            _labelString = _roomAttribute.AttributeName + "\n" + _area.ToString() + " " + _unit;


            //Set hatch and label withm given argument
            Plane textPlane = new Plane(_basePlane);
            textPlane.Origin = _roomOrigin;
            DimensionStyle labelStyleClone = docProperty.GetDimStyle(labelHeight);
            // Wrapping is switched on but with infinite width, so lines break only at the newline
            // in the text.
            TextEntity textEntity = TextEntity.Create(_labelString, textPlane, labelStyleClone, true, Double.PositiveInfinity, 0.0000);
            // The mask draws a background behind the text so it stays readable over the hatch
            // fill.
            textEntity.MaskEnabled = true;
            RM_Label = new GH_TextEntity(textEntity);
            RM_Hatch = new GH_Hatch(_hatch);

            //Set following actions according to current private data members
            RM_Label.OverwriteColor(true, _roomAttribute.LabelColor);
            RM_Hatch.OverwriteColor(true, _roomAttribute.AttributeColor, RM_Hatch.BoundColor);
            IsLabelVisible = true;
        }

        public override string TypeName
        {
            get
            {
                return "Room";
            }
        }
        public override string TypeDescription
        {
            get
            {
                return "Room Object Contains Hatch and Text as Room Name";
            }
        }

        public override bool IsValid
        {
            get
            {
                return _isValid;
            }
        }
        public override string IsValidWhyNot
        {
            get
            {
                return _isValidWhynot;
            }
        }
        public override string ToString()
        {
            if (!this.IsValid)
            {
                return string.Format("Invalid Room | {0}", _isValidWhynot);
            }
            return string.Format("Name [{0}]; Area [{1}]; {2}", this.RM_Attribute.AttributeName, RM_Area, RM_Attribute.AttributeColor);
        }
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            RhinoApp.WriteLine("DuplicateGeometry is curretly not supported");
            return null;
        }
        public override BoundingBox Boundingbox
        {
            get
            {
                // Union of the hatch and label boxes; both goo are null on an invalid room.
                BoundingBox ClippingBox = RM_Hatch.Boundingbox;
                ClippingBox.Union(RM_Label.Boundingbox);
                return ClippingBox;
            }
        }
        /// <summary>
        /// The transform is ignored and the untransformed box is returned.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            RhinoApp.WriteLine("GetBoundingBox is curretly not supported");
            return Boundingbox;
        }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            RhinoApp.WriteLine("Transform is curretly not supported");
            return null;
        }
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            RhinoApp.WriteLine("Morph is curretly not supported");
            return null;
        }
        /// <summary>
        /// Both methods defer to the base goo, which has no access to the private fields, so none
        /// of the room's own data is written or read.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            return base.Read(reader);
        }
    }
}
