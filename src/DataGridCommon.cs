/*
 * Decides whether a double-click landed on the selected row by hit-testing the mouse position
 * relative to that row's container.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Namespace1
{
    public static class DataGridCommon
    {
        /// <summary>
        /// DataGridRow内の文字数が 0 件の場合 DoubleClick イベントが発生しないように対応
        /// </summary>
        public static bool IsRowDoubleClicked(DataGrid dataGrid, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem != null)
            {
                // 指定座標にあるオブジェクトを取得する(選択行のオブジェクトを取得)
                DataGridRow? dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) as DataGridRow;
                // The container is null when no row element exists for the item, for example a
                // virtualized row that has scrolled out of view, and then the click is ignored.
                if (dataGridRow != null)
                {
                    var point = e.GetPosition(dataGridRow);
                    var hit = dataGridRow.InputHitTest(point);
                    if (hit != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
