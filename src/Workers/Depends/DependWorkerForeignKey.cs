/*
 * Makes foreign keys skip, during sync, any dependency that comes from the referenced-table
 * property, and leaves every other dependency to the owned-sub-object rules of the base class.
 */
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    /// <summary>
    /// Foreign Key depend worker
    /// </summary>
    internal class DependWorkerForeignKey : Quest.Schema.MSSQL.Sync.Workers.Depends.DependWorkerOwnedSubObject
    {
        protected override bool IsSyncIgnoreDepend(Depend depend, bool above)
        {
            if (depend.Type.FromProperty)
            {
                if (depend.Type.PropertyIndex == Infos.RefTable.Index)
                    return true;
            }

            return base.IsSyncIgnoreDepend(depend, above);
        }
    }
}
