/*
 * Turns UiControl configuration into control view models, recursing into group boxes. Each
 * detected control type maps to a factory, and unknown types yield null and are dropped. Each
 * control's visibility is then wired to another parameter's value through the Messenger.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using UI.Core.Config;
using UI.Core.Conventions;
using UI.Core.Converters;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;

namespace UI.Core.Factory
{
    public static class Generators
    {
        public static ObservableCollection<ControlBase> GenerateControls(ICollection<UiControl> uiControls)
        {
            // Capacity is preset to the input count, and null results are skipped, so the output
            // can be shorter than the input.
            List<ControlBase> controls = new List<ControlBase>(uiControls.Count);
            foreach (UiControl uiControl in uiControls)
            {
                ControlBase control = GenerateControl(uiControl);
                if (control != null)
                {
                    controls.Add(control);
                }
            }
            return new ObservableCollection<ControlBase>(controls);
        }

        private static ControlBase GenerateControl(UiControl uiControl)
        {
            ControlBase control = null;
            // Mac and Pin reuse TextBoxControl. GroupBox builds its children by recursing on
            // NestedControls.
            switch (uiControl.DetectedControlType)
            {
                case ControlType.GroupBox:
                    control = new GroupBoxControl(uiControl.GroupName, uiControl.Orientation)
                    {
                        Controls = GenerateControls(uiControl.NestedControls)
                    };
                    break;
                case ControlType.Label:
                    control = LabelControl.Create(uiControl);
                    break;
                case ControlType.TextBox:
                    control = TextBoxControl.Create(uiControl);
                    break;
                case ControlType.StateSwitch:
                    control = StateSwitchControl.Create(uiControl);
                    break;
                case ControlType.StateSwitchMasked:
                    control = StateSwitchMaskedControl.Create(uiControl);
                    break;
                case ControlType.IntegerUpDown:
                    control = IntegerUpDownControl.Create(uiControl);
                    break;
                case ControlType.DoubleUpDown:
                    control = DoubleUpDownControl.Create(uiControl);
                    break;
                case ControlType.List:
                    control = ListControl.Create(uiControl);
                    break;
                case ControlType.Mac:
                    control = TextBoxControl.Create(uiControl);
                    break;
                case ControlType.Pin:
                    control = TextBoxControl.Create(uiControl);
                    break;
				case ControlType.Lls:
                    control = LlsControl.Create(uiControl);
					break;
                case ControlType.DropDownList:
                    control = ComboBoxControl.Create(uiControl);
                    break;
            }

            // Runs for every UiControl, including when no factory matched.
            SetVisibilityDependency(uiControl, control);

            return control;
        }

        /// <summary>
        /// A VisibilityDependOnId of zero or less means there is no dependency. Visibility values
        /// take precedence over invisibility values. The values string becomes the converter
        /// parameter, and the converter turns the value relayed under that id into the control's
        /// Visibility. For example, with id 12 and values "1", each change of the message
        /// registered under 12 is converted and written to Visibility, and a Visible result
        /// triggers UpdateAllowed.
        /// </summary>
        private static void SetVisibilityDependency(UiControl uiControl, ControlBase control)
        {
            if (uiControl.VisibilityDependOnId <= 0)
            {
                return;
            }
            if (!string.IsNullOrEmpty(uiControl.VisibilityDependOnValues))
            {
                Messenger.Instance.Subscribe<ControlBase, Visibility>(control,
                    x => x.Visibility,
                    uiControl.VisibilityDependOnId, new ControlVisibilityConverter(),
                    uiControl.VisibilityDependOnValues);
            }
            else if (!string.IsNullOrEmpty(uiControl.InvisibilityDependOnValues))
            {
                Messenger.Instance.Subscribe<ControlBase, Visibility>(control,
                    x => x.Visibility,
                    uiControl.VisibilityDependOnId, new ControlInvisibilityConverter(),
                    uiControl.InvisibilityDependOnValues);
            }
        }
    }
}
