/*
 * Exception for an object that cannot be found, with the object's full search-level name in its
 * message.
 */
using System;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.MSSQL.Sync
{
    public class ObjectNotFoundException : ApplicationException
    {
        public ObjectNotFoundException(SearchLevels<string> levels) : base(string.Format("Object not found: {0}", levels.FullName))
        {
        }
    }
}
