/*
 * Builds new label elements with default sizes and positions, groups and ungroups selected
 * elements, and gives elements numbered display names. CreateElement picks a builder by element
 * type, splitting text into static, date and serial variants, then moves the result to the
 * requested point. Most builders size the element as a fraction of the label and center it.
 * MakeComposite moves the selected elements into the label's inner list under a new group whose
 * box encloses them. DisComposite reverses this, turning each member's group-relative position
 * into an absolute one that accounts for the group's rotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using WelviVia.dialog;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Utils;

namespace WelviVia.Page.P_LabelEdit
{
    class ElementCreate
    {
        /// <summary>
        /// 各种元素的缺省建立方法, 主菜单使用的
        /// </summary>
        /// <param name="ctool"></param>
        /// <param name="subtool"></param>
        /// <returns></returns>
        internal static ElementBase CreateElement(ELEMENTTYPE ctool, int subtool, System.Windows.Point p, LabelModel MyLabel, string BmpContent = null) {
            // Returns null for types not handled below and when a dialog is cancelled. Otherwise
            // the element's top-left corner is set to p, replacing the default position its
            // builder chose.
            ElementBase newele = null;
            switch (ctool) {
                case ELEMENTTYPE.BARCODE1D:
                    newele = NewElementB1D(MyLabel);
                    break;
                case ELEMENTTYPE.BARCODE2D:
                    newele = NewElementB2D(MyLabel);
                    break;
                case ELEMENTTYPE.SHAPE:
                    newele = NewElementShape(MyLabel);
                    break;
                case ELEMENTTYPE.LINE:
                    newele = NewElementLine(MyLabel);
                    break;
                case ELEMENTTYPE.IMAGE:
                    newele = NewElementImage(MyLabel, BmpContent);
                    break;
                case ELEMENTTYPE.LOGO:
                    newele = NewElementLogo(MyLabel);
                    break;
                case ELEMENTTYPE.TEXT:
                    switch (subtool) {
                        case 0: //静态文本
                            newele = NewElementText(MyLabel);
                            break;
                        case 1: //日期变量
                            newele = NewElementText(MyLabel);
                            newele.DataType = DATATYPE.DATETIME;
                            // The first entry of the localized ';'-separated format list becomes
                            // the default date format.
                            string[] ss = LangUse.Get("EB_DateFormatList").Split(';');
                            if (ss.Length > 0) {
                                newele.DatetimeFormat = ss[0];
                            }
                            break;
                        case 2: //流水号
                            DlgSelectSerialElement s = new DlgSelectSerialElement();
                            // If the dialog is closed without a choice, null is returned and
                            // nothing is created. Any chosen type other than the two barcodes
                            // falls back to text.
                            if (!s.ShowDialog().Value) {
                                return null;
                            }
                            switch (s.SelectIDX) {
                                case ELEMENTTYPE.BARCODE1D:
                                    newele = NewElementB1D(MyLabel);
                                    break;
                                case ELEMENTTYPE.BARCODE2D:
                                    newele = NewElementB2D(MyLabel);
                                    break;
                                default:
                                    newele = NewElementText(MyLabel);
                                    break;
                            }
                            newele.DataType = DATATYPE.SERIAL;
                            ss = LangUse.Get("EB_SerialFormatList").Split(';');
                            if (ss.Length > 0) {
                                newele.SerialFormat = ss[0];
                            }
                            newele.SerialPos = "1";
                            break;
                    }
                    break;
                case ELEMENTTYPE.TABLE:
                    newele = NewElementTable(MyLabel);
                    break;
                case ELEMENTTYPE.OBJECT:
                    newele = NewElementObject(MyLabel, "Graph", "123", false);
                    break;
                case ELEMENTTYPE.PARAMETER:
                    newele = NewElementParam(MyLabel, 1, "88888");
                    break;
                case ELEMENTTYPE.HOTSPOT:
                    newele = NewElementHot(MyLabel);
                    break;
            }
            if (newele != null) {     //视图上的左上角
                newele.DispLeft = (float)p.X;
                newele.DispTop = (float)p.Y;
            }
            return newele;
        }

        /// <summary>
        /// 新建一个条码元素, 其它属性基本用的缺省值
        /// </summary>
        /// <param name="currentLabel"></param>
        /// <returns></returns>
        internal static ElementBase NewElementB1D(LabelModel currentLabel) {
            // The barcode is half the label width by a third of its height, centered; for example,
            // a 60×30 label gives a 30×10 barcode at (15, 10).
            float xl = (float)currentLabel.Width;
            float yl = (float)currentLabel.Height;
            float el = (float)(currentLabel.Width / 2);    //条码尺寸
            float eh = (float)(currentLabel.Height / 3);

            float dl = (xl - el) / 2;         //条码位置
            float dt = (yl - eh) / 2;
            return new ElementBarcode1d(currentLabel, "1234567890", 4, dl, dt, el, eh);
        }
        public static ElementBase NewElementB2D(LabelModel currentLabel) {
            float xl = (float)currentLabel.Width;
            float yl = (float)currentLabel.Height;
            // The side is the smaller of half the width and half the height, so the square fits. A
            // 60×30 label gives side 15 at (22.5, 7.5).
            float xw = xl / 2;    //正方形尺寸
            float xh = yl / 2;
            float ei = xw > xh ? xh : xw;

            float xp = (xl - ei) / 2;         //位置
            float yp = (yl - ei) / 2;
            return new ElementBarcode2d(currentLabel, "1234567890", null,xp, yp, ei, ei);
        }
        internal static ElementBase NewElementLine(LabelModel currentLabel) {
            float xl = (float)currentLabel.Width;
            float yl = (float)currentLabel.Height;
            // The line is a fifth of the label width and 1 unit high, centered on the label.
            float el = (float)(xl / 5);    //线尺寸
            float eh = 1;

            float dl = (xl - el) / 2;         //位置
            float dt = (yl - eh) / 2;
            return new ElementLine(currentLabel, dl, dt, el, eh, 0,0.2f);
        }
        internal static ElementBase NewElementShape(LabelModel currentLabel) {
            float xl = (float)currentLabel.Width;
            float yl = (float)currentLabel.Height;
            // The shape is a fifth of the label in each direction, centered.
            float el = (float)(currentLabel.Width / 5);    //形状尺寸
            float eh = (float)(currentLabel.Height / 5);

            float dl = (xl - el) / 2;         //形状位置
            float dt = (yl - eh) / 2;
            return new ElementShape(currentLabel, dl, dt, el, eh,0.3f,2);
        }
        public static ElementBase NewElementText(LabelModel label) {
            if(label == null) {
                return null;
            }
            // Text starts at the label's origin with a box a fifth of the label's width by a tenth
            // of its height.
            float EWidth = label.Width / 5;
            float EHeight = label.Height / 10;
            string contxt = LangUse.Get("T_Text");
            ElementText et = new ElementText(label, contxt, 0, 0, EWidth, EHeight, 0.0f, 0.0f, label.scale) {
                TextMode = 1,
                AutoHeight = true,
            };
            // Font size steps with the box width: under 20 gives 5, under 60 gives 10, under 120
            // gives 20, and anything larger gives 40. For example, a 100-wide label gives a box
            // width of 20 and so size 10.
            et.FontSize = EWidth < 20 ? 5 : EWidth < 60 ? 10 : EWidth < 120 ? 20 : 40;
            return et;
        }
        static ElementBase NewElementImage(LabelModel MyLabel, string BmpContent) {
            //新建一个1:1的图片
            Bitmap bitmap = BRAVATIXBitmap.GetImageFromContent(BmpContent);
            if (bitmap == null) {
                bitmap = new Bitmap(100, 100);
            }
            float xl = (float)MyLabel.Width;
            float yl = (float)MyLabel.Height;
            float iw = bitmap.Width;               //图片尺寸
            float ih = bitmap.Height;
            bitmap.Dispose();
            float aspectRatio = ih / iw;    //图片比例值
            //设置图片尺寸
            iw = (float)MyLabel.Width / 4;
            ih = iw * aspectRatio;
            // 计算图片的居中坐标
            float xp = (xl - iw) / 2;         //位置
            float yp = (yl - ih) / 2;
            return new ElementImage(MyLabel, BmpContent, xp, yp,iw,ih){
                UseDither = false
            };
        }
        static ElementBase NewElementLogo(LabelModel MyLabel) {
            //选择是图片还是图标
            WpfSelectIconOrPic logolist = new WpfSelectIconOrPic();
            // Cancelling the picker creates nothing. The chosen content is sized and centered the
            // same way as in NewElementImage, but UseDither is not set.
            if (!(bool)logolist.ShowDialog()) {
                return null;
            }
            //新建一个1:1的图片
            string BmpContent = logolist.MSelBmpContent;
            Bitmap bitmap = BRAVATIXBitmap.GetImageFromContent(BmpContent);
            if (bitmap == null) {
                bitmap = new Bitmap(100, 100);
            }
            float xl = (float)MyLabel.Width;
            float yl = (float)MyLabel.Height;
            float iw = bitmap.Width;               //图片尺寸
            float ih = bitmap.Height;
            bitmap.Dispose();
            float aspectRatio = ih / iw;    //图片比例值
            //设置图片尺寸
            iw = (float)MyLabel.Width / 4;
            ih = iw * aspectRatio;
            // 计算图片的居中坐标
            float xp = (xl - iw) / 2;         //位置
            float yp = (yl - ih) / 2;
            return new ElementImage(MyLabel, BmpContent, xp, yp, iw, ih);
        }
        internal static ElementBase NewElementTable(LabelModel label) {
            float xl = label.Width;
            float yl = label.Height;
            // The table is two thirds of the label each way, but at least 15 wide and 10 high, and
            // centered. For example, an 18×12 label gives 12×8, which is raised to 15×10 at (1.5,
            // 1).
            float el = (float)((label.Width / 3) * 2);    //表格尺寸
            float eh = (float)((label.Height / 3) * 2);
            if (eh < 10) {
                eh = 10;
            }
            if (el < 15) {
                el = 15;
            }
            float dl = (xl - el) / 2;         //表格位置
            float dt = (yl - eh) / 2;
            return new ElementTable(label, 3, 3, dl, dt, el, eh,0.33333334f,0.6666667f);
        }
        internal static ElementBase NewElementObject(LabelModel lb,string otype,string opath,bool embed) {
            ElementBase elementObj = new ElementObject(lb, 0, 0, 100, 100, "") {
                Content = opath,
                DataType = DATATYPE.CONSTANT,
                ObjType = otype,
                ObjEmbed = embed,
            };
            return elementObj;
        }
        internal static ElementBase NewElementHot(LabelModel lb) {
            ElementBase elementHot =  new ElementHotspot(lb, 0, 0, 10, 10, 1);
            return elementHot;
        }

        public static ElementBase NewElementParam(LabelModel lb, int rtype, string rdata) {
            ElementBase elements = new ElementParam(lb, rtype, rdata);
            return elements;
        }


        /// <summary>
        /// 将选中了的元素打成组, 要求这些元素都没有被锁定
        /// </summary>
        /// <param name="clbl"></param>
        /// <returns></returns>
        internal static bool MakeComposite(LabelModel clbl) {
            // Stops at once when the label reports a locked element, so nothing is grouped.
            if (clbl.HasLockedElementWarning()) {
                return false;
            }
            ElementComposite ece = new ElementComposite(clbl);
            List<ElementBase> rlist = new List<ElementBase>();     //保留的元素列表

            // The group gets its ID before the loop because each selected element's ParentID is
            // set to that ID.
            ece.MkElementId();
            MkElementNewName(ece);
            ece.Index = clbl.Elements.Count;

            ece.SetScalePos(clbl.scale, clbl.homex, clbl.homey);
            // These track the bounding box of the selected elements. They start from extreme
            // values so the first element sets them.
            float rpl = float.MaxValue;
            float rpt = float.MaxValue;
            float rpr = float.MinValue;
            float rpb = float.MinValue;
            //将选中元素的序号赋值到组,删除原列表里被组合的元素
            foreach (ElementBase v in clbl.Elements) {
                if (v.IsSelected) {   //且没有被锁定
                    v.ParentID = ece.ID;
                    if (rpl > v.DispLeft) {
                        rpl = v.DispLeft;
                    }
                    if (rpt > v.DispTop) {
                        rpt = v.DispTop;
                    }
                    if (rpr < v.DispRight) {
                        rpr = v.DispRight;
                    }
                    if (rpb < v.DispBottom) {
                        rpb = v.DispBottom;
                    }
                    // Each selected element is unselected, moved to the inner list and listed as a
                    // member. Unselected elements are kept for the new top-level list.
                    v.UnSelect(true);       //后面还要selected
                    clbl.InnerElementsAdd(v); ;
                    ece.Members.Add(v.ID);
                } else {
                    rlist.Add(v);
                }
            }
            ece.DispLeft = rpl;
            ece.DispTop = rpt;
            ece.RWidth = Math.Abs(rpl - rpr);
            ece.RHeight = Math.Abs(rpt - rpb);
            //重排所有元件相对位置
            foreach (string kid in ece.Members) {
                ElementBase v = clbl.InnerElementFindById(kid);
                if (v != null) {
                    v.ElementLeft -= ece.ElementLeft;
                    v.ElementTop -= ece.ElementTop;
                }
            }
            ece.Select();  //这个必须选中，否则拖拽没法动
            ece.RebuildBitmap();

            // The group goes first in the new top-level list, and the grouped elements no longer
            // appear there.
            rlist.Insert(0, ece);
            clbl.Elements = rlist;
            return true;
        }
        /// <summary>
        /// 将当前选中的组解散, 如果选中了的不是组则什么也不做
        /// </summary>
        /// <param name="clbl"></param>
        /// <returns></returns>
        internal static bool DisComposite(LabelModel clbl) {
            // Only the first selected element is checked. Anything that is not a group returns
            // false and changes nothing.
            ElementBase tb = clbl.FirstSelected();
            if (!(tb is ElementComposite)) {
                return false;
            }
            ElementComposite txc = tb as ElementComposite;
            List<ElementBase> rlist = new List<ElementBase>();     //保留的元素列表
            foreach (ElementBase v in clbl.Elements) { //留下不在组里的
                if (v != tb) {
                    rlist.Add(v);
                }
            }
            // Each member found in the inner list is removed from it and put at the front of the
            // top-level list, so members end up in reverse order ahead of the rest. It is then
            // selected and detached from the group.
            foreach (string s in txc.Members) {
                ElementBase v = clbl.InnerElementFindById(s);
                if (v != null) {
                    float vel = 0f, vet = 0f;
                    clbl.InnerElementsRemoveById(s);
                    rlist.Insert(0, v);
                    v.Select();      //这个必须选中，否则拖拽没法动
                    v.ParentID = "";
                    v.SetScalePos(clbl.scale, 0.0f, 0.0f);
                    //同步更改元素的位置和旋转角度, 做成绝对坐标
                    switch (txc.NormalRotation()) {
                        case 0:     //0度
                            vel = v.ElementLeft + txc.ElementLeft;
                            vet = v.ElementTop + txc.ElementTop;
                            break;
                        case 1:     //90度
                            // At 90 degrees, the member's old left becomes its top offset. Its new
                            // left is the group height less its own height, converted to mm, minus
                            // its old top.
                            vel = txc.ElementLeft + v.ViewPx2MM(txc.RHeight - v.RHeight) - v.ElementTop;
                            vet = txc.ElementTop + v.ElementLeft;
                            v.Rotation = (v.NormalRotation() + 1) % 4 * 90;
                            break;
                        case 2:     //180度
                            vel = txc.ElementLeft + v.ViewPx2MM(txc.RWidth - v.RWidth) - v.ElementLeft;
                            vet = txc.ElementTop + v.ViewPx2MM(txc.RHeight - v.RHeight) - v.ElementTop;
                            v.Rotation = (v.NormalRotation() + 2) % 4 * 90;
                            break;
                        case 3:     //270度
                            vel = txc.ElementLeft + v.ElementTop;
                            vet = txc.ElementTop + v.ViewPx2MM(txc.RHeight - v.RWidth) - v.ElementLeft;
                            v.Rotation = (v.NormalRotation() + 3) % 4 * 90;
                            break;
                    }
                    v.ElementLeft = vel;
                    v.ElementTop = vet;
                    v.RebuildBitmap();  //同步到画面显示
                }
            }
            // The group itself is not in rlist, so it leaves the label.
            clbl.Elements = rlist;
            return true;
        }

        /// <summary>
        /// Returns without setting a name when the element has no owner label.
        /// </summary>
        internal static void MkElementNewName(ElementBase ce) {
            if(ce.m_owner == null) {
                return;
            }
            string tname = ce.Type.ToString();
            // Reflection finds the enum member's field so its Description attribute, if present,
            // can be localized. Otherwise the enum name is used.
            FieldInfo fd = ce.Type.GetType().GetField(ce.Type.ToString());
            if (fd != null) {
                object[] objattrs = fd.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (objattrs != null && objattrs.Length > 0) {
                    tname = ((DescriptionAttribute)objattrs[0]).Description;
                    tname = LangUse.Get(tname);
                }
            }
            // Nextid is read and then incremented on the owner. With Nextid 7 the name ends in 7,
            // and the next element gets 8.
            ce.Name = tname + (ce.m_owner.Nextid++).ToString();
        }
    }
}
