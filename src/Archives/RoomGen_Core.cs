/*
 * Declares an empty class with no fields or methods.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using SpacePlanner.Archives;

namespace SpacePlanner.Archives
{
    public class RoomGen_Core
    {
    }
}
