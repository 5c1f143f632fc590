/*
 * Holds a room's name, color, room origin and label origin, plus two change flags. It is built
 * either field by field or by parsing one comma-separated string. Three properties wrap the name,
 * color and label origin into keyed UserString objects.
 */
using System.Drawing;
using System.Globalization;
using Rhino.Geometry;

namespace SpacePlanner.Archives
{
    public struct UserData
    {
        /// <summary>
        /// Expects at least twelve comma-separated fields: name, red, green, blue, three
        /// room-origin coordinates, three label-origin coordinates, then two booleans. Coordinates
        /// parse with the invariant culture and the color integers with the current culture. A
        /// missing or malformed field throws. Example: "Kitchen,255,0,0,0,0,0,1,2,0,False,True"
        /// gives a red room at the origin with its label at (1,2,0).
        /// </summary>
        public UserData(string parseString)
        {
            var split = parseString.Split(',');
            this.DataRoomName = split[0];
            this.DataRoomColor = Color.FromArgb(int.Parse(split[1]), int.Parse(split[2]), int.Parse(split[3]));
            this.DataRoomOrigin = new Point3d(double.Parse(split[4], CultureInfo.InvariantCulture), double.Parse(split[5], CultureInfo.InvariantCulture), double.Parse(split[6], CultureInfo.InvariantCulture));
            this.DataLabelOrigin = new Point3d(double.Parse(split[7], CultureInfo.InvariantCulture), double.Parse(split[8], CultureInfo.InvariantCulture), double.Parse(split[9], CultureInfo.InvariantCulture));
            this.RoomAttributeChanged = bool.Parse(split[10]);
            this.LabelOriginChanged = bool.Parse(split[11]);
        }

        public UserData(string name, Color color, Point3d roomOrigin, Point3d labelOrigin, bool roomAttributeChanged, bool labelOriginChanged)
        {
            this.RoomAttributeChanged = roomAttributeChanged;
            this.LabelOriginChanged = labelOriginChanged;

            this.DataRoomName = name;
            this.DataRoomColor = color;
            this.DataRoomOrigin = roomOrigin;
            this.DataLabelOrigin = labelOrigin;
        }

        public string DataRoomName { get; private set; }
        public Color DataRoomColor { get; private set; }
        public Point3d DataRoomOrigin { get; private set; }
        public Point3d DataLabelOrigin { get; private set; }
        public bool RoomAttributeChanged { get; set; }
        public bool LabelOriginChanged { get; set; }

        public UserString Ustring_DataName
        {
            get
            {
                return new UserString("DataRoomName", this.DataRoomName.ToString());
            }
        }

        public UserString Ustring_DataColor
        {
            get
            {
                // Writes four numbers, in alpha, red, green, blue order.
                UserString uString = new UserString("DataRoomColor", string.Format("{0},{1},{2},{3}", this.DataRoomColor.A, this.DataRoomColor.R, this.DataRoomColor.G, this.DataRoomColor.B));
                return uString;
            }
        }

        public UserString Ustring_DataLabelOrigin
        {
            get
            {
                // The invariant culture keeps a dot as the decimal separator in every locale.
                UserString uString = new UserString("DataLabelOrigin", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", this.DataLabelOrigin.X, this.DataLabelOrigin.Y, this.DataLabelOrigin.Z));
                return uString;
            }
        }
    }
}
