using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViDi2.Training;

namespace CLIP
{
    /// <summary>
    /// Static class with extend methods
    /// </summary>
    public static class ExtendMethods
    {
        #region DataGrid
        /// <summary>
        /// Determine whether data stored in DataGrid is valid, by checking if any of its rows have validation errors.
        /// https://stackoverflow.com/questions/5756062/how-can-i-check-whether-wpf-toolkits-datagrid-has-validation-errors
        /// </summary>
        /// <param name="dg"></param>
        /// <returns></returns>
        public static bool HasError(this DataGrid dg)
        {
            // A validation error on the grid itself is enough, so rows are only scanned when the
            // grid has none.
            if (Validation.GetHasError(dg))
                return true;
            // Rows that have no generated container come back as null and are skipped, so only
            // rows that currently exist as containers are checked.
            return GetRows(dg).Any(r => r != null && Validation.GetHasError(r));
        }

        /// <summary>
        /// Helps make iterating all the DataGridRows easier
        /// </summary>
        /// <param name="dg"></param>
        /// <returns></returns>
        public static IEnumerable<DataGridRow> GetRows(DataGrid dg)
        {
            // Lazy: each container is looked up only as the caller enumerates.
            foreach (object item in dg.Items)
                yield return (DataGridRow)dg.ItemContainerGenerator.ContainerFromItem(item);
        }
        #endregion DataGrid

        #region IDatabase
        /// <summary>
        /// Check whether the current image has ROI
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public static bool IsROIApplied(this IDatabase database)
        {
            // True when no listed entry has Index -1, which includes an empty list.
            return !database.List("", "", true).Any(x => x.Index == -1);
        }
        #endregion IDatabase

        #region MenuItem
        /// <summary>
        /// Search a menu item in this <see cref="MenuItem"/> 
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <remarks>Search until it matches </remarks>
        public static bool Contains(this MenuItem menuItem, System.Func<MenuItem, bool> predicate)
        {
            bool result = false;

            if (menuItem == null)
            {
                return result;
            }

            // Only direct children are searched, not nested submenus.
            foreach (var child in menuItem.Items)
            {
                if (child == null)
                {
                    continue;
                }

                // Items that are not MenuItems, such as separators, are skipped without calling
                // the predicate.
                var childMenuItem = child as MenuItem;
                if (childMenuItem == null)
                {
                    continue;
                }

                // The first match ends the loop, so later children are never evaluated.
                result = predicate(childMenuItem);
                if (result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Search a menu item in this <see cref="MenuItem"/> 
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <remarks>Search until it matches </remarks>
        public static MenuItem Find(this MenuItem menuItem, System.Func<MenuItem, bool> predicate)
        {
            MenuItem result = null;

            if (menuItem == null)
            {
                return result;
            }

            // Only direct children are examined; the first child satisfying the predicate is
            // returned, otherwise null.
            foreach (var child in menuItem.Items)
            {
                if (child == null)
                {
                    continue;
                }

                var childMenuItem = child as MenuItem;
                if (childMenuItem == null)
                {
                    continue;
                }

                if (predicate(childMenuItem))
                {
                    result = childMenuItem;
                    break;
                }
            }

            return result;
        }
        #endregion MenuItem
    }
}
