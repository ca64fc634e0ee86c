/*
 * Holds menu choices in four string-keyed dictionaries, one per value type. All four are created
 * empty in the constructor, and Add on an existing key throws.
 */
using System;
using System.Collections.Generic;


namespace XnInSightFramework
{
    public class MenuSelections
    {
        public Dictionary<string, string> StringProperties; 
        public Dictionary<string, int> IntProperties; 
        public Dictionary<string, float> FloatProperties;
        public Dictionary<string, Object> ObjectProperties;

        public MenuSelections()
        {
            StringProperties = new Dictionary<string, string>();
            IntProperties = new Dictionary<string, int>();
            FloatProperties = new Dictionary<string, float>();
            ObjectProperties = new Dictionary<string, object>();
        }


    }
}
