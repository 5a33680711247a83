/*
 * Keeps running float totals per key: an existing key has the value added, a new key starts at it.
 * Example: adding 1.5 then 2 gives 3.5.
 */
using System;
using System.Collections.Generic;

namespace DataStudio.Common.Utilities
{
    public static class DictionaryOperations
    {
        public static void UpdateValueByKey(Dictionary<String, float> dictionaryToUpdate, String key, float value)
        {
            if (dictionaryToUpdate.ContainsKey(key))
            {
                dictionaryToUpdate[key] += value;
            }
            else
            {
                dictionaryToUpdate[key] = value;
            }
        }
    }
}
