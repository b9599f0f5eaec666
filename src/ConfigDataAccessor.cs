/*
 * Merges several configuration accessors into a single accessor that exposes all of their items.
 * The constructor walks the inner accessors in list order and maps each item name to that
 * accessor's getter, setter and type methods. Get, set and type requests are then sent to
 * whichever accessor owns the name. If a name appears in more than one accessor, the first one
 * keeps it and later ones are logged as errors.
 */
using System;
using System.Collections.Generic;
using SELDALOR.Logger;
using SELDALOR.DataAccessor;

namespace SELDALOR.Vsx
{
    public class ConfigDataAccessor : IConfigDataAccessor
    {
        private static CCWLogger logger_ = CCWLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// May be null, and may hold null entries; both are skipped during initialization.
        /// </summary>
        private List<IConfigDataAccessor> innerDataAccessor;
        // configuration item name -> getter function
        private Dictionary<string, Func<string, object>> getConfigItemValueDict;
        // configuration item name -> setter function
        private Dictionary<string, Func<string, object, int>> setConfigItemValueDict;

        /// <summary>
        /// Filled together with the getter and setter maps, so all three always share the same set
        /// of keys.
        /// </summary>
        private Dictionary<string, Func<string, Type>> getConfigItemTypeDict;

        public ConfigDataAccessor(string configObjName, List<IConfigDataAccessor> accessorList)
        {
            innerDataAccessor = accessorList;
            this.ConfigObjectName = configObjName;
            InitializeConfigItems();
        }

        private void InitializeConfigItems()
        {
            getConfigItemValueDict = new Dictionary<string, Func<string, object>>();
            setConfigItemValueDict = new Dictionary<string, Func<string, object, int>>();
            getConfigItemTypeDict = new Dictionary<string, Func<string, Type>>();

            if (innerDataAccessor != null)
            {
                for (int i = 0; i < innerDataAccessor.Count; i++)
                {
                    IConfigDataAccessor accessor = innerDataAccessor[i];
                    if (accessor != null)
                    {
                        SortedList<int, string> tmpConfigItems = accessor.GetConfigItemNameList();
                        // Indexing a SortedList by j looks up the key j, not the j-th position, so
                        // each inner list must use keys 0 to Count-1, as GetConfigItemNameList
                        // below does.
                        for (int j = 0; j < tmpConfigItems.Count; j++)
                        {
                            string configKey = tmpConfigItems[j];
                            // Because accessors are visited in list order, an item name shared by
                            // two accessors is kept by the earlier one.
                            if (!getConfigItemValueDict.ContainsKey(configKey))
                            {
                                // These delegates are bound to this accessor instance, and the
                                // item name is passed back to it on each call.
                                getConfigItemValueDict.Add(configKey, accessor.GetConfigItemValue);
                                getConfigItemTypeDict.Add(configKey, accessor.GetConfigItemType);
                                setConfigItemValueDict.Add(configKey, accessor.SetConfigItemValue);
                            }
                            else // if the configItem has existed, we don't add the same one again.
                            {
                                logger_.ErrorFormat("ConfigDataAccessor: config item {0} of {1} has existed in current configuration", configKey, accessor.ConfigObjectName);
                            }
                        }
                    }
                }
            }
        }

        #region --- IConfigDataAccessor implementation
        public string ConfigObjectName
        {
            get; private set;
        }

        public object GetConfigItemValue(string name)
        {
            object value = null;
            if (getConfigItemValueDict != null && getConfigItemValueDict.ContainsKey(name))
            {
                // An unknown name returns null, the same result as an item whose stored value is
                // null.
                value = getConfigItemValueDict[name].Invoke(name);
            }

            return value;
        }

        public int SetConfigItemValue(string name, object newData)
        {
            // Zero means success. A nonzero code from the owning accessor is passed through
            // unchanged, for example 3 stays 3, and an unknown name yields 1.
            int status = 0;
            if (setConfigItemValueDict != null)
            {
                if (setConfigItemValueDict.ContainsKey(name))
                {
                    int result = setConfigItemValueDict[name].Invoke(name, newData);
                    if (result != 0)
                    {
                        status = result;
                        logger_.ErrorFormat("ConfigDataAccessor: Failed to set config item value {0} ", name);

                    }
                }
                else
                {
                    status = 1;
                    logger_.ErrorFormat("ConfigDataAccessor: Unsupported config item {0}", name);
                }
            }

            return status;
        }

        public SortedList<int, string> GetConfigItemNameList()
        {
            // Numbers the merged item names from zero in the getter map's enumeration order, so
            // three items get the keys 0, 1 and 2.
            SortedList<int, string> configItemNameList = new SortedList<int, string>();
            int i = 0;
            foreach (var configItem in getConfigItemValueDict)
            {
                configItemNameList.Add(i++, configItem.Key);
            }

            return configItemNameList;
         }

        /// <summary>
        /// Get the type of the specific config item
        /// </summary>
        public Type GetConfigItemType(string name)
        {
            Type type = null;

            // A name with no owning accessor gives a null type rather than an exception.
            if (getConfigItemTypeDict != null && getConfigItemTypeDict.ContainsKey(name))
            {
                 type = getConfigItemTypeDict[name].Invoke(name);
            }

            return type;
        }
        #endregion
    }
}
