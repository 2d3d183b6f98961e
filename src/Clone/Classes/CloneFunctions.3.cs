using DataAccess.Clone.Model;

namespace DataAccess.Clone.Classes
{
    public partial class CloneFunctions : ICloneFunctions
    {
    }
}
