// Stand-in for the workbench configuration data access contract (SELDALOR.DataAccessor): named configuration items read and written by name.
using System;
using System.Collections.Generic;

namespace SELDALOR.DataAccessor
{
    public interface IConfigDataAccessor
    {
        string ConfigObjectName { get; }

        // Item names keyed 0 to Count-1.
        SortedList<int, string> GetConfigItemNameList();

        Type GetConfigItemType(string name);

        object GetConfigItemValue(string name);

        // Returns 0 on success, otherwise an error code.
        int SetConfigItemValue(string name, object newData);
    }
}
