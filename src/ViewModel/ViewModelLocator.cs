namespace VelneVo.ViewModel
{
    /// <summary>
    /// The window's DataContext: the one instance of each view model that the views bind and the
    /// other classes reach through MainWindow.Instance.Locator.
    /// </summary>
    public class ViewModelLocator
    {
        public ButtonListVM ListVM { get; } = new ButtonListVM();
        public UpdateItemVM UpdateVM { get; } = new UpdateItemVM();
        public AboutVM AboutVM { get; } = new AboutVM();
    }
}
