/*
 * Picks the cell template for each module row and builds one DataTemplate per ModuleViewModel that
 * creates a ListItemCS bound to that module. The template is cached on the view model so later
 * calls reuse it, and non-module items get null.
 */
using Xamarin.Forms;
using EasyIoTCloud.ViewModel;
using EasyIoTCloud.CustomCells;

namespace EasyIoTCloud
{
	class ModuleDataTemplateSelector : DataTemplateSelector
	{
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var moduleVm = item as ModuleViewModel;
			if (moduleVm == null)
			{
				return null;
			}
			if (moduleVm.ModuleTemplate != null)
				return moduleVm.ModuleTemplate;
			// Load the template
			moduleVm.ModuleTemplate = new DataTemplate(() => new ListItemCS(moduleVm));
			return moduleVm.ModuleTemplate;
		}
	}
}
