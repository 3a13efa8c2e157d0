/*
 * Event data naming a floating component type, which only the constructor sets.
 */
using System;

namespace FMB.Configurator.Events
{
    public class FloatingViewChangeEvent : EventArgs
    {
        public FloatingComponentType ComponentType { get; private set; }

        public FloatingViewChangeEvent(FloatingComponentType componentType)
        {
            ComponentType = componentType;
        }
    }
}
