// Stand-in for the host: GH_IO.Types, the plain value types the archive stores.
namespace GH_IO.Types
{
    public struct GH_Point3D
    {
        public double x, y, z;
        public GH_Point3D(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct GH_Plane
    {
        public GH_Point3D Origin, XAxis, YAxis;
        public GH_Plane(double Ox, double Oy, double Oz, double Xx, double Xy, double Xz, double Yx, double Yy, double Yz)
        {
            Origin = new GH_Point3D(Ox, Oy, Oz);
            XAxis = new GH_Point3D(Xx, Xy, Xz);
            YAxis = new GH_Point3D(Yx, Yy, Yz);
        }
    }
}
