/*
 * Searches a control tree depth-first for the first control whose property has the given id,
 * returning null if none matches.
 */
using System.Collections.ObjectModel;

namespace UI.Core.Factory.Controls
{
    public static class ControlBaseExtensions
    {
        public static ControlBase FindControl(this ObservableCollection<ControlBase> controls, int propertyIdToFind)
        {
            foreach (ControlBase controlBase in controls)
            {
                GroupBoxControl group = controlBase as GroupBoxControl;
                if (group != null)
                {
                    // A group's children are searched before the group itself is tested, and a
                    // match inside the group ends the search.
                    ControlBase control = FindControl(group.Controls, propertyIdToFind);
                    if (control != null)
                    {
                        return control;
                    }
                }

                // Controls without a property are skipped.
                if (controlBase.Property != null && controlBase.Property.Id == propertyIdToFind)
                {
                    return controlBase;
                }
            }
            return null;
        }
    }
}
