/*
 * Scrolls the template builder's entries list to the next entry whose ConditionButton is visible.
 * A scroll button inside an entry finds its ListViewItem first. If that item is not selected, the
 * click only selects it and sets isScrollButtonClicked, and the search from index 0 waits for the
 * item container generator to report ContainersGenerated. If the item is already selected, the
 * search starts just after the lowest fully visible entry. The search wraps around the list and
 * shows a message when no entry matches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LormeRia.Utilities;

namespace LormeRia.Pages
{
    public partial class TemplateBuilderPage : UserControl
    {
        /// <summary>
        /// Set by a click that had to select its item first, and cleared by the next
        /// ContainersGenerated status so the deferred search runs once.
        /// </summary>
        private bool isScrollButtonClicked;

        public TemplateBuilderPage()
        {
            InitializeComponent();

            this.DataContext = TemplateBuilderPageViewModel.Instance;

            // Deferred scroll requests are completed from generator status changes, so this
            // subscription must exist before any click.
            EntriesItemsControl.ItemContainerGenerator.StatusChanged += ItemContainerStatusChangedHandler;
        }

        private void ItemContainerStatusChangedHandler(object sender, EventArgs e)
        {
            if (isScrollButtonClicked && EntriesItemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                isScrollButtonClicked = false;

                scrollToNextEntryWithCondition(0);
            }
        }

        private void ScrollToNextEntry_Cliked(object sender, RoutedEventArgs e)
        {
            try
            {
                Button clickedButton = sender as Button;
                // Walks up the visual tree from the button, so a button outside any ListViewItem
                // ends the click here.
                DependencyObject listViewItem = findParentTreeItem(clickedButton, typeof(ListViewItem));
                if (listViewItem == null) return;
                ListViewItem currListViewItem = listViewItem as ListViewItem;

                if (currListViewItem.IsSelected == false)
                {
                    // The flag is set before selecting, so a generator status change that follows
                    // the selection can run the search.
                    isScrollButtonClicked = true;
                    currListViewItem.IsSelected = true;
                }
                else
                {
                    // An index past the end is reset to 0 by the search, so clicking at the last
                    // entry wraps to the top.
                    scrollToNextEntryWithCondition(findCurrentBottomIndex() + 1);
                }
            }
            catch (Exception ex)
            {
                Tracing.Instance.Logger.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns the first i where entry i is visible and entry i+1 is not, or Count-1 if there
        /// is no such pair. For example, with entries 0–2 on screen and 3 below, it returns 2.
        /// </summary>
        private int findCurrentBottomIndex()
        {
            int i = 0;
            for (; i < EntriesItemsControl.Items.Count - 1; ++i)
            {
                FrameworkElement previousFrameworkElement = EntriesItemsControl.ItemContainerGenerator.ContainerFromItem(EntriesItemsControl.Items.GetItemAt(i)) as FrameworkElement;
                FrameworkElement nextFrameworkElement = EntriesItemsControl.ItemContainerGenerator.ContainerFromItem(EntriesItemsControl.Items.GetItemAt(i + 1)) as FrameworkElement;
                if (isUserVisible(previousFrameworkElement, EntriesScrollViewer) == true
                    && isUserVisible(nextFrameworkElement, EntriesScrollViewer) == false)
                    break;
            }
            return i;
        }

        private bool isUserVisible(FrameworkElement element, FrameworkElement container)
        {
            // A virtualized entry has no container and is not shown.
            if (element == null || !element.IsVisible)
                return false;

            // Maps the element's own rectangle into the container's coordinate space so both
            // rectangles can be compared.
            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);

            // The top-left corner must be inside, and so must a point one third of the height
            // above the bottom-right corner. A 60-pixel entry therefore counts when all but its
            // bottom 20 pixels are shown.
            return rect.Contains(bounds.TopLeft) && rect.Contains(new Point(bounds.BottomRight.X, bounds.BottomRight.Y - element.ActualHeight / 3.0));
        }

        /// <summary>
        /// Matches on the runtime type's Name only, without the namespace or base types, and
        /// returns null after reaching the root.
        /// </summary>
        private DependencyObject findParentTreeItem(DependencyObject CurrentControl, Type ParentType)
        {
            bool blnFound = true;
            while (blnFound == true)
            {
                DependencyObject ctrlParent = VisualTreeHelper.GetParent(CurrentControl);
                string ParentTypeName = ParentType.Name;

                if (ctrlParent == null)
                {
                    blnFound = false;
                }
                else
                {
                    if (ctrlParent.GetType().Name == ParentTypeName)
                    {
                        return ctrlParent;
                    }
                    else
                    {
                        CurrentControl = ctrlParent;
                    }
                }
            }
            return null;
        }

        private void scrollToNextEntryWithCondition(int index)
        {
            try
            {
                if (EntriesItemsControl.Items.Count == 0) return;
                if (index >= EntriesItemsControl.Items.Count || index < 0) index = 0;

                int startIndex = index;
                bool foundEntry = false;

                do
                {
                    // Wraps past the end to the start of the list.
                    if (startIndex >= EntriesItemsControl.Items.Count)
                    {
                        startIndex = 0;
                        // This fires only when the search began at 0, which means the whole list
                        // has already been checked.
                        if (startIndex == index) break;
                    }

                    // A virtualized entry has no container, so it is skipped rather than checked.
                    FrameworkElement currentItem = EntriesItemsControl.ItemContainerGenerator.ContainerFromItem(EntriesItemsControl.Items.GetItemAt(startIndex)) as FrameworkElement;
                    if (currentItem != null)
                    {
                        // Applying the template first lets FindName locate ConditionButton in a
                        // container whose template has not been built yet.
                        currentItem.ApplyTemplate();
                        Button conditionButton = EntriesItemsControl.ItemTemplate.FindName("ConditionButton", currentItem) as Button;
                        if (conditionButton != null && conditionButton.Visibility == Visibility.Visible)
                        {
                            currentItem.BringIntoView();
                            foundEntry = true;
                            break;
                        }
                    }

                    ++startIndex;
                } while (startIndex != index);

                // Reached after one full loop with no visible ConditionButton.
                if (!foundEntry)
                    StaticMethods.ShowMessageBox("Can not find the next entry with condition applied.", StaticMethods.MessageTypeEnum.INFO);
            }
            catch (Exception ex)
            {
                Tracing.Instance.Logger.TraceException(ex);
            }
        }
    }
}
