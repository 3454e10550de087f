/*
 * Moves label elements through the system clipboard as label XML, and deletes or swaps them in an
 * editor. Copy puts the selected elements into a temporary label of the same size and scale, adds
 * every element nested in selected groups and tables, and writes that label's XML as clipboard
 * text. Paste reads the text back and gives every element and nested element a fresh ID and name.
 * It then rewrites group member lists and table cell references to the new IDs and places the
 * result at the mouse or at a fixed offset. Delete and replace keep the editor's control list,
 * canvas children, layer list and the label's element list in step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WelviVia.Model.Ctrl;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.P_LabelEdit
{
    public class CutCopyPaste
    {
        /// <summary>
        /// Returns true once the clipboard is written. Selected elements are visited in label
        /// order. For groups and tables, the nested elements go into the temporary label's inner
        /// list, while the top-level element itself goes into its Elements.
        /// </summary>
        public static bool CopyElements(LabelModel srclabel) {
            //将选中的元素复制做成一个标签XML,再copy到剪贴板
            LabelModel cpLabel = new LabelModel("", srclabel.Width, srclabel.Height) {
                scale = srclabel.scale,
            };
            //复制元素
            foreach (ElementBase v in srclabel.Elements) {
                if (v.IsSelected) {
                    if(v.Type == ELEMENTTYPE.COMPOSITE || v.Type == ELEMENTTYPE.TABLE) {
                        // Passing a null ID keeps the top-level element out of the inner list; it
                        // is added to Elements on the next line instead.
                        InnerCopy(srclabel, cpLabel, v, null);
                    }
                    cpLabel.Elements.Add(v);
                }
            }
            //保存XML到剪贴板
            string cpText  = cpLabel.ToXml();
            System.Windows.Forms.Clipboard.Clear();
            System.Windows.Forms.Clipboard.SetText(cpText);
            return true;
        }
        /// <summary>
        /// Walks nested elements depth first. Children are looked up by ID in the source label's
        /// inner list and added before their container, so a group inside a table adds its members
        /// first and then the group. Member IDs or cell references that are not found are skipped.
        /// </summary>
        static void InnerCopy (LabelModel srclabel, LabelModel lb, ElementBase el, string myid) {    //递归复制组或表格内的元素
            if (el.Type == ELEMENTTYPE.COMPOSITE) {
                foreach (string cid in (el as ElementComposite).Members) {
                    ElementBase cel = srclabel.InnerElementFindById(cid);
                    if (cel != null) {
                        InnerCopy(srclabel, lb, cel, cid);
                    }
                }
            }else if(el.Type == ELEMENTTYPE.TABLE) {
                //读取这个元素包含的标签
                var ele2 = el as ElementTable;
                for (int i = 0; i < ele2.RowCount; i++) {
                    for (int j = 0; j < ele2.ColCount; j++) {
                        // GetCellAt takes the column index first, then the row. A cell's E holds
                        // the ID of the element placed in that cell and is empty when the cell has
                        // no element.
                        KMCellBody p = ele2.Cells.GetCellAt(j, i);
                        if (p != null && !BRAVATIXString.IsNullOrEmpty(p.E)) {
                            ElementBase pe = srclabel.InnerElementFindById(p.E);
                            if (pe != null) {
                                InnerCopy(srclabel, lb, pe, p.E);
                            }
                        }
                    }
                }
            }
            if (!BRAVATIXString.IsNullOrEmpty(myid)) {   //加上自己
                ElementBase rt = srclabel.InnerElementFindById(myid);
                lb.InnerElementsAdd(rt);
            }
        }

        /// <summary>
        /// Deletion runs only after the copy step reports success, so a cut does not remove
        /// elements that failed to reach the clipboard.
        /// </summary>
        public static bool CutElements(LabelEditViewModel srcview, LabelModel srclabel) {
            if (!CopyElements(srclabel)) {
                return false;
            }
            return DeleteElements(srcview, srclabel);
        }
        //返回是否删除了至少一个选中的元素
        public static bool DeleteElements(LabelEditViewModel editor, LabelModel srclabel) {
            if (editor == null) {
                return false;
            }
            List<BRAVATIXBaseControl> xDelList = new List<BRAVATIXBaseControl>();//要删除的元素
            List<BRAVATIXBaseControl> xRepList = new List<BRAVATIXBaseControl>();//要保留的元素
            bool hasSelect = false;
            foreach (BRAVATIXBaseControl v in editor.KMCtrlList) {
                if (v.m_ele == null) {
                    xRepList.Add(v);
                    continue;
                }
                ElementBase ele = v.m_ele;
                if (ele.IsSelected && !ele.IsLock) {   //且没有被锁定
                    if(ele.Type == ELEMENTTYPE.COMPOSITE || ele.Type == ELEMENTTYPE.TABLE) {
                        // Nested elements are removed from the label's inner list right away. The
                        // top-level element is dropped from Elements in the second pass.
                        InnerDelete(srclabel, ele, null);
                    }
                    xDelList.Add(v);
                    hasSelect = true;
                } else {
                    xRepList.Add(v);
                }
            }
            foreach (BRAVATIXBaseControl v in xDelList) {     
                // If the control being edited is deleted, the last kept control becomes current.
                // When nothing is kept, CurEditCtrl is left as it is.
                if(v == editor.CurEditCtrl && xRepList.Count > 0) {
                    editor.CurEditCtrl = xRepList[xRepList.Count - 1];
                }
                // Each deleted control is taken off the canvas, the control list, the layer list
                // and the label, so none of the four still refers to it.
                editor.SView.VCanvasDraw.Children.Remove(v);
                editor.KMCtrlList.Remove(v);
                editor.LayerItems.Remove(v.LayerItem);
                editor.MyLabel.Elements.Remove(v.m_ele);
            }
            return hasSelect;
        }
        /// <summary>
        /// Works in post-order like InnerCopy: the contents of a table or group are removed before
        /// the container itself. The top-level call passes a null ID, so only descendants are
        /// removed here.
        /// </summary>
        static void InnerDelete(LabelModel srclabel, ElementBase el, string myid) {    //递归删除组或表格内的元素

            if (el.Type == ELEMENTTYPE.TABLE) {
                //读取这个元素包含的标签
                var ele2 = el as ElementTable;
                for (int i = 0; i < ele2.RowCount; i++) {
                    for (int j = 0; j < ele2.ColCount; j++) {
                        KMCellBody p = ele2.Cells.GetCellAt(j, i);
                        if (p != null && !BRAVATIXString.IsNullOrEmpty(p.E)) {
                            ElementBase pe = srclabel.InnerElementFindById(p.E);
                            if (pe != null) {
                                InnerDelete(srclabel, pe, p.E);
                            }
                        }
                    }
                }
            } else if (el.Type == ELEMENTTYPE.COMPOSITE) {
                foreach (string cid in (el as ElementComposite).Members) {
                    ElementBase cel = srclabel.InnerElementFindById(cid);
                    if (cel != null) {
                        InnerDelete(srclabel, cel, cid);
                    }
                }
            }
            if (!BRAVATIXString.IsNullOrEmpty(myid)) {   //删除自己
                srclabel.InnerElementsRemoveById(myid);
            }
        }

        /// <summary>
        /// Returns false when there is no view, when the clipboard text is empty or does not load
        /// as a label with elements, or when any exception is thrown while pasting. Selection is
        /// cleared before loading, so only pasted elements end up selected.
        /// </summary>
        public static bool PasteElements(LabelEditViewModel targetview, int mouseX, int mouseY, int Offset = 0) {
            if(targetview == null) {
                return false;
            }
            LabelModel tlable = targetview.MyLabel;
            //粘贴到当前标签, old_id 原来的ID
            string ClipBoardtext = System.Windows.Forms.Clipboard.GetText();
            if (string.IsNullOrEmpty(ClipBoardtext)) {
                return false;
            }
            targetview.UnSelectAll();
            try {
                LabelModel cpLabel = LabelModel.LoadFromXml(ClipBoardtext);
                if (cpLabel == null || cpLabel.Elements.Count == 0) {
                    return false;
                }
                // The loaded elements take the target label's scale and origin, so their display
                // coordinates match the target view.
                cpLabel.SetScalePos(tlable.scale, tlable.homex, tlable.homey, false);
                //找到这些控件的左上角的最小值来偏移
                float rpl = float.MaxValue,rpt = float.MaxValue;
                foreach (ElementBase v in cpLabel.Elements) {
                    if (rpl > v.DispLeft) {
                        rpl = v.DispLeft;
                    }
                    if (rpt > v.DispTop) {
                        rpt = v.DispTop;
                    }
                }
                //奇怪，用锚点做偏移时用ViewPx2MM做比例会有误差，让粘贴的控件相对鼠标位置会有偏差
                float rplx = rpl - mouseX;     
                float rptx = rpt - mouseY;
                foreach (ElementBase v in cpLabel.Elements) {
                    //保留原粘贴元素的ID和ParentID关系
                    var old_id = v.ID;
                    // Before it is added, the element gets a fresh ID, the next Index after the
                    // existing elements, a new name and the target label as owner.
                    v.MkElementId();
                    v.Index = tlable.Elements.Count;
                    ElementCreate.MkElementNewName(v);
                    v.m_owner = tlable;
                    tlable.Elements.Add(v);
                    //程序生成ID不一样的, 相关的ID都要更新
                    var new_id = v.ID;
                    //递归模式找到当前元素内的所有新分配的ID
                    if (v.Type == ELEMENTTYPE.COMPOSITE || v.Type == ELEMENTTYPE.TABLE) {
                        // Nested elements still sit in cpLabel's inner list under their old IDs.
                        // InnerPaste gives them new IDs and moves them into the target label.
                        InnerPaste(tlable, cpLabel, v, old_id, new_id);
                    }                   
                    if (Offset == 0) {
                        v.DispLeft -= rplx;
                        v.DispTop -= rptx;
                    } else {
                        v.DispLeft += Offset;
                        v.DispTop += Offset;
                    }
                    v.Eval_edit(); 
                    //同时刷新原件刷新显示位图,否则组合的元件贴图刷新不了
                    v.RebuildBitmap();
                    v.Select();
                    //查找对应相关的页面元素,并生成和选中页面元素
                    targetview.AddControlForElement(v);
                }
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Nested elements are changed in place inside srclabel, which is the label loaded from the
        /// clipboard. Each one gets a new ID and name, the target as owner and newid as its
        /// ParentID, and is added to the target's inner list. The method then recurses with that
        /// element's new ID, so deeper levels point at it.
        /// </summary>
        static void InnerPaste(LabelModel targetlabel, LabelModel srclabel, ElementBase e, string oldid, string newid) {
            if(e.Type == ELEMENTTYPE.COMPOSITE) {
                ElementComposite e1 = e as ElementComposite;
                List<string> nmembers = new List<string>();
                foreach (string cid in e1.Members){
                    ElementBase cel = srclabel.InnerElementFindById(cid);
                    if (cel != null) {
                        //原标签里的改ID
                        cel.MkElementId();
                        cel.m_owner = targetlabel;
                        ElementCreate.MkElementNewName(cel);
                        cel.ParentID = newid;
                        //新标签里加新元素                  
                        targetlabel.InnerElementsAdd(cel);
                        string newcid = cel.ID;
                        nmembers.Add(newcid);
                        //保留原ID是为了原标签里要用
                        InnerPaste(targetlabel, srclabel, cel, cid, newcid);
                    }                   
                }
                // Members is replaced by the list of new IDs. A member ID not found in srclabel is
                // left out of the new list.
                e1.Members = nmembers;
            }else if (e.Type == ELEMENTTYPE.TABLE) {
                //更换这个元素包含的标签ID
                var ele2 = (ElementTable)e;
                for (int i = 0; i < ele2.RowCount; i++) {
                    for (int j = 0; j < ele2.ColCount; j++) {
                        KMCellBody p = ele2.Cells.GetCellAt(j, i);
                        if (p != null && !BRAVATIXString.IsNullOrEmpty(p.E)) {
                            ElementBase pe = srclabel.InnerElementFindById(p.E);
                            if (pe != null) {
                                string sid = p.E;//保留原来的ID
                                //原标签里的改ID
                                pe.MkElementId();
                                pe.m_owner = targetlabel;
                                ElementCreate.MkElementNewName(pe);
                                pe.ParentID = newid;
                                //新标签里加新元素                  
                                targetlabel.InnerElementsAdd(pe);
                                string spid = pe.ID;
                                // The cell is pointed at the nested element's new ID, so the table
                                // can find its contents in the target label.
                                p.E = spid;
                                //保留原ID是为了原标签里要用
                                InnerPaste(targetlabel, srclabel, pe, sid, spid);
                            }
                        }
                    }
                }
            }           
        }

        //用新增的元素替换原有的元素
        public static bool ReplaceElement(LabelEditViewModel editor, LabelModel srclabel, ElementBase src, ElementBase dst) {
            if (editor == null) {
                return false;
            }
            bool hasSelect = false;
            // Only the first unlocked control whose element ID equals src.ID is replaced, and the
            // loop stops after that match. dst takes over the old ID so references to it still
            // match. Returns false when no such control exists.
            for (int i = 0; i < editor.KMCtrlList.Count; i ++) {
                BRAVATIXBaseControl v = editor.KMCtrlList[i];
                if (v.m_ele == null) {
                    continue;
                }
                ElementBase ele = v.m_ele;
                if (ele.ID != null && ele.ID.Equals(src.ID) && !ele.IsLock) {
                    dst.ID = ele.ID;
                    srclabel.ReplaceElement(ele.ID, dst);
                    BRAVATIXBaseControl nc = BRAVATIXBaseControl.BuildFromElement(dst, editor);
                    if (nc != null) {
                        editor.KMCtrlList[i] = nc;
                        // The new control takes the old one's canvas index, so its drawing order
                        // is kept. If the old control is not on the canvas, the new one is
                        // appended.
                        int re3 = editor.SView.VCanvasDraw.Children.IndexOf(v);
                        if (re3 != -1) {
                            editor.SView.VCanvasDraw.Children.RemoveAt(re3);
                            editor.SView.VCanvasDraw.Children.Insert(re3, nc);
                        } else {
                            editor.SView.VCanvasDraw.Children.Add(nc);
                        }
                        re3 = editor.LayerItems.IndexOf(v.LayerItem);
                        if (re3 != -1) {
                            editor.LayerItems[re3] = nc.LayerItem;
                        } else {
                            editor.LayerItems.Insert(1, nc.LayerItem);
                        }
                    }

                    // If no control could be built, the old control stays in the list and becomes
                    // current.
                    editor.SetCurrentCtrl(nc ?? v);
                    hasSelect = true;
                    break;
                }                
            }
            return hasSelect;
        }
    }
}
