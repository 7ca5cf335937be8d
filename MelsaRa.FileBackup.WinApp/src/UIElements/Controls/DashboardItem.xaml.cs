/*
 * A dashboard tile whose title, texts, button caption and icon are dependency properties, so the
 * host XAML can set or bind them. A press of its inner button is turned into AddClick, a bubbling
 * routed event. The constructor makes the control its own DataContext, which lets its template
 * bind straight to these properties by name.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    public partial class DashboardItem : UserControl
    {
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Text1
        {
            get => (string)GetValue(Text1Property);
            set => SetValue(Text1Property, value);
        }

        public string Text2
        {
            get => (string)GetValue(Text2Property);
            set => SetValue(Text2Property, value);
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

        /// <summary>
        /// These are registered without metadata, so each property reads null until the host sets
        /// it. The names passed to Register must match the CLR wrappers above, or XAML cannot find
        /// them.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty Text1Property = DependencyProperty.Register("Text1", typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty Text2Property = DependencyProperty.Register("Text2", typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(DashboardItem));
        public static readonly DependencyProperty IconPathProperty = DependencyProperty.Register("IconPath", typeof(DataTemplate), typeof(DashboardItem));

        /// <summary>
        /// Handlers are kept by the routed-event system through AddHandler, not in a delegate
        /// field.
        /// </summary>
        public event RoutedEventHandler AddClick
        {
            add => AddHandler(AddClickEvent, value);
            remove => RemoveHandler(AddClickEvent, value);
        }

        /// <summary>
        /// With Bubble routing the event travels up from this tile. An ancestor panel can handle
        /// clicks from many tiles with one handler and tell them apart by the event source.
        /// </summary>
        public static readonly RoutedEvent AddClickEvent = EventManager.RegisterRoutedEvent("AddClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DashboardItem));

        private void RaiseAddClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(AddClickEvent));
        }

        /// <summary>
        /// Lets derived controls raise AddClick the same way the inner button does.
        /// </summary>
        protected void OnAddClick()
        {
            RaiseAddClickEvent();
        }

        public DashboardItem()
        {
            InitializeComponent();
            // This is set after InitializeComponent. Because the value is local, bindings on this
            // element in a parent's XAML that rely on the inherited DataContext resolve against
            // the tile instead.
            DataContext = this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RaiseAddClickEvent();
        }

    }
}
