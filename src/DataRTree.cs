/*
 * An empty class with a constructor that does nothing and no state.
 */
using Grasshopper.Kernel;

namespace SpacePlanner
{
    public class DataRTree 
    {
        public DataRTree()
        {

        }
    }
}
