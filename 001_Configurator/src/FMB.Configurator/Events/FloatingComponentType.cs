namespace FMB.Configurator.Events
{
    public enum MenuType
    {
        Generated,
        Constant
    }

    public delegate void SelectedMenuEventHandler(object sender, SelectedMenuEventArgs args);

    public enum FloatingComponentType
    {
        None,
        Help,
        Info,
        Settings,
        Language,
    }
}
