using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Interfaces
{
#if false // IThematicModel is declared in IThematicModel.cs
    /// <summary>
    /// Common interface of the thematic models; SetViewType reports whether the view type was set.
    /// </summary>
    public interface IThematicModel
    {
        bool SetViewType(ViewType viewType);
    }
#endif

    /// <summary>
    /// Thematic model with a list of production lines.
    /// </summary>
    public interface IDatabaseMonitoring : IThematicModel
    {
        List<KeyValueObject> Lines { get; set; }
    }
    public interface IAllSingleValues : IThematicModel
    {
        int PkIdent { get; set; }
    }
    public interface ICurrentRejects : IThematicModel
    {
        List<KeyValueObject> Lines { get; set; }
    }
}
