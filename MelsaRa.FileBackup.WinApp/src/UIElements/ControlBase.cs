/*
 * Hides a WPF TabControl's header strip by replacing its item container style with one that
 * collapses every tab item; a null control throws ArgumentNullException.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements
{
    public static class ControlBase
    {
        public static void HideTabControlHeader(TabControl tabControl)
        {
            if (tabControl == null)
            {
                throw new ArgumentNullException(nameof(tabControl));
            }

            var style = new Style();
            style.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            tabControl.ItemContainerStyle = style;
        }
    }
}
