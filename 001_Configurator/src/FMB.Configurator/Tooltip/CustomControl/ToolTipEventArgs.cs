/*
 * Carries the help object from a tooltip's F1 key-up through the messenger to whatever handles it.
 */
using System;
using UI.Core.Localization;

namespace FMB.Configurator.Tooltip.CustomControl
{
    public class ToolTipEventArgs : EventArgs
    {
        public HelpObject HelpObject { get; private set; }

        public ToolTipEventArgs(HelpObject helpObject)
        {
            HelpObject = helpObject;
        }
    }
}
