/*
 * Finds WPF item containers and scrolls virtualized lists. ContainerFromItem asks the tree's own
 * generator first, then searches depth first through containers that already exist. ScrollToIndex
 * locates the first VirtualizingPanel in a control's visual tree and has it bring an index into
 * view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DiskStat
{
   public class TreeViewHelper
   {
      public static TreeViewItem ContainerFromItem(TreeView treeView, object item)
      {
         TreeViewItem container = (TreeViewItem)treeView.ItemContainerGenerator.ContainerFromItem(item);
         if (container != null)
            return container;
         return ContainerFromItem(treeView.ItemContainerGenerator, treeView.Items, item);
      }

      /// <summary>
      /// Descends only into children whose containers have been generated. Items under collapsed or
      /// not yet realized nodes are not found, and null is returned.
      /// </summary>
      private static TreeViewItem ContainerFromItem(ItemContainerGenerator parentItemContainerGenerator, ItemCollection itemCollection, object item)
      {
         foreach (var subItem in itemCollection)
         {
            TreeViewItem subContainer = (TreeViewItem)parentItemContainerGenerator.ContainerFromItem(subItem);
            if (subContainer != null)
            {
               TreeViewItem resultContainer = (TreeViewItem)subContainer.ItemContainerGenerator.ContainerFromItem(item);
               if (resultContainer != null)
                  return resultContainer;
               resultContainer = ContainerFromItem(subContainer.ItemContainerGenerator, subContainer.Items, item);
               if (resultContainer != null)
                  return resultContainer;
            }
         }
         return null;
      }

      public static void ScrollToIndex(DependencyObject listBox, int index)
      {
         VirtualizingPanel virtualizingPanel = FindVisualChild<VirtualizingPanel>(listBox);
         // The visual tree must already contain a VirtualizingPanel; otherwise the search returns
         // null.
         virtualizingPanel.BringIndexIntoViewPublic(index);
      }

      /// <summary>
      /// Searches depth first, checking the node itself before its children, and returns the first
      /// match.
      /// </summary>
      private static T FindVisualChild<T>(DependencyObject depObj) where T : class
      {
         if(depObj is T)
         {
            return depObj as T;
         }
         for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
         {
            var child = VisualTreeHelper.GetChild(depObj, i);
            var result = FindVisualChild<T>(child);
            if (result != null)
               return result;
         }
         return null;
      }
   }
}
