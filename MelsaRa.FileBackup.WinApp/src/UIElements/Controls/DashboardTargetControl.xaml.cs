/*
 * A dashboard tile that shows a backup target. Its title, target path, button caption and icon are
 * dependency properties. Clicking its inner button raises AddClick, a routed event that bubbles up
 * to ancestors. The control is its own DataContext, so its template binds to these properties by
 * name.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    public partial class DashboardTargetControl : UserControl
    {
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string TargetPath
        {
            get => (string)GetValue(TargetPathProperty);
            set => SetValue(TargetPathProperty, value);
        }

        public string ButtonText
        {
            get => (string)GetValue(ButtonTextProperty);
            set => SetValue(ButtonTextProperty, value);
        }

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public DataTemplate IconPath
        {
            get => (DataTemplate)GetValue(IconPathProperty);
            set => SetValue(IconPathProperty, value);
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DashboardTargetControl));
        /// <summary>
        /// TargetPath is only text to display; nothing in this class reads or checks the path.
        /// </summary>
        public static readonly DependencyProperty TargetPathProperty = DependencyProperty.Register("TargetPath", typeof(string), typeof(DashboardTargetControl));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(DashboardTargetControl));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(DashboardTargetControl));
        /// <summary>
        /// None of the five registrations has metadata, so unset properties read null and changes
        /// trigger no callbacks.
        /// </summary>
        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register("IconPath", typeof(DataTemplate), typeof(DashboardTargetControl));

        public event RoutedEventHandler AddClick
        {
            add => AddHandler(AddClickEvent, value);
            remove => RemoveHandler(AddClickEvent, value);
        }

        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent("AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardTargetControl));

        /// <summary>
        /// Both the button handler and OnAddClick use this, so each raises the same event with this
        /// control as its source.
        /// </summary>
        private void RaiseAddClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }

        protected void OnAddClick()
        {
            RaiseAddClickEvent();
        }

        public DashboardTargetControl()
        {
            InitializeComponent();
            // This overrides the inherited DataContext, so bindings inside the template resolve
            // against this control.
            DataContext = this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseAddClickEvent();
        }

    }
}
