using System;

namespace SELDALOR.DataAccessor
{
    public interface IConfigDataAccessor
    {
        System.Collections.Generic.SortedList<int, string> GetConfigItemNameList();
        System.Func<string, System.Type> GetConfigItemType { get; set; }
        System.Func<string, object> GetConfigItemValue { get; set; }
        System.Func<string, object, int> SetConfigItemValue { get; set; }
        object/*?*/ ConfigObjectName { get; set; } // ConfigDataAccessor.cs:66
    }
}
