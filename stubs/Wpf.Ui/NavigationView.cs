// Stand-in for the WPF UI (Wpf.Ui) control library (not served by any registry here): plain-WPF versions of the members the gateway calls.
// This file: NavigationView (a menu list on the left, a content frame on the right) and NavigationViewItem.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Wpf.Ui.Controls
{
    /// <summary>A menu entry; selecting it navigates the NavigationView to a new instance of TargetPageType.</summary>
    public class NavigationViewItem : ListBoxItem
    {
        public Type TargetPageType { get; set; }

        public NavigationViewItem()
        {
            Padding = new Thickness(12, 8, 12, 8);
        }
    }

    /// <summary>Shows MenuItems in a list and the current page in a frame beside it.</summary>
    public class NavigationView : ContentControl
    {
        private readonly ListBox menu = new ListBox();
        private readonly Frame frame = new Frame();
        private bool selectingFromCode;

        public ObservableCollection<NavigationViewItem> MenuItems { get; } = new ObservableCollection<NavigationViewItem>();

        public NavigationView()
        {
            menu.ItemsSource = MenuItems;
            menu.MinWidth = 180;
            menu.BorderThickness = new Thickness(0, 0, 1, 0);
            menu.SelectionChanged += OnMenuSelectionChanged;

            frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            // No back navigation is offered, so the journal is emptied instead of keeping old pages alive.
            frame.Navigated += (sender, args) =>
            {
                while (frame.CanGoBack)
                {
                    frame.RemoveBackEntry();
                }
            };

            var layout = new Grid();
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(frame, 1);
            layout.Children.Add(menu);
            layout.Children.Add(frame);
            Content = layout;
        }

        /// <summary>Creates the page with its parameterless constructor and shows it; selects the item that targets it.</summary>
        public bool Navigate(Type pageType)
        {
            if (pageType == null)
            {
                return false;
            }
            selectingFromCode = true;
            try
            {
                menu.SelectedItem = FindItem(pageType);
            }
            finally
            {
                selectingFromCode = false;
            }
            return frame.Navigate(Activator.CreateInstance(pageType));
        }

        private NavigationViewItem FindItem(Type pageType)
        {
            foreach (NavigationViewItem item in MenuItems)
            {
                if (item.TargetPageType == pageType)
                {
                    return item;
                }
            }
            return null;
        }

        private void OnMenuSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!selectingFromCode && menu.SelectedItem is NavigationViewItem item && item.TargetPageType != null)
            {
                Navigate(item.TargetPageType);
            }
        }
    }
}
