/*
 * Plain class, outside Stylet's Screen type, with a handler in the shape of a tree selection event
 * and a private step for switching tables.
 */
using System.Windows;
using System.Windows.Controls;
namespace WelviVia.Page
{
    class DataTransformModel
    {
        public DataTransformModel()
        {
        }

        public void TreeDataTransforms_SelectedItemChanged(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// 选ig切换数据表
        /// </summary>
        private void DoSelectSrcTable()
        {
           
        }

    }
}
