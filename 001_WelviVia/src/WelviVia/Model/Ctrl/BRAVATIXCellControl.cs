/*
 * Builds the control for an element inside a table cell: the normal subclass comes from
 * BuildFromElement, the cell is bound, and a table-cell panel wired to the control's
 * AttrToViewChanged goes ahead of its other panels.
 */
using System.Windows;
using System.Windows.Controls;
using PelriRio;
using PelriRio.core;

namespace WelviVia.Model.Ctrl
{
    public class BRAVATIXCellControl : BRAVATIXBaseControl
    {

        public static BRAVATIXBaseControl BuildCellCtrl(Page.P_LabelEdit.LabelEditViewModel owner, ElementBase e,BRAVATIXBaseControl parentCtrl, KMCellBody cell)
        {


            BRAVATIXBaseControl vChild = BRAVATIXBaseControl.BuildFromElement(e, owner, parentCtrl);
            vChild.m_cell = cell; //绑定单元格信息

            // 为新增控件增加报表属性            
            var cattr = new Attr.AttrTableCell();
            vChild.Attrs.Insert(0, cattr);
            cattr.AttrToViewEvent += vChild.AttrToViewChanged;
            cattr.SetAttrs(e, cell);
            cattr.editor = owner;

            return vChild;
        }

    }

}
