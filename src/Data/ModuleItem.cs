/*
 * Shapes of the module list response: modules with id, name, type and parameters, each parameter
 * carrying a string value, unit, description and a timestamp. Id and Parameters start non-null, so
 * matching and iteration work when the JSON leaves them out; Name and ModuleType start null.
 */
using System.Collections.Generic;

namespace EasyIoTCloud.Data
{
    public class ModuleList
    {
        public ModuleList() { Modules = new List<ModuleItem>(); }

        public List<ModuleItem> Modules { get; set; }
    }

    public class ModuleItem
    {
        public ModuleItem() { Id = "";  Parameters = new List<ParameterItem>(); }

        public string Id { get; set; }

        public string Name { get; set; }

        public string ModuleType { get; set; }

        public List<ParameterItem> Parameters { get; set; }
    }

    public class ParameterItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Unit { get; set; }

        public System.DateTime Timestamp { get; set; }

        public string Value { get; set; }
    }
}
