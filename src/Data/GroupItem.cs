/*
 * Shapes of the group list response: named groups, each listing modules that are matched by Id
 * against the full module list when tabs are built.
 */
using System.Collections.Generic;

namespace EasyIoTCloud.Data
{
    public class GroupList
    {
        public GroupList() { Groups = new List<GroupItem>(); }

        public List<GroupItem> Groups { get; set; }
    }

    public class GroupItem
    {
        public GroupItem()
        {
            GroupName = "";
            Modules = new List<ModuleItem>();
        }

        public string GroupName { get; set; }

        public List<ModuleItem> Modules { get; set; }
    }
}
