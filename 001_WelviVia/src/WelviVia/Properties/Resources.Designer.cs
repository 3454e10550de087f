namespace WelviVia.Properties
{
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WelviVia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap aligncenter
        {
            get
            {
                object obj = ResourceManager.GetObject("aligncenter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap alignhorz
        {
            get
            {
                object obj = ResourceManager.GetObject("alignhorz", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap alignleft
        {
            get
            {
                object obj = ResourceManager.GetObject("alignleft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap alignright
        {
            get
            {
                object obj = ResourceManager.GetObject("alignright", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap alignvert
        {
            get
            {
                object obj = ResourceManager.GetObject("alignvert", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap areaBkg
        {
            get
            {
                object obj = ResourceManager.GetObject("areaBkg", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap barcode2d_black
        {
            get
            {
                object obj = ResourceManager.GetObject("barcode2d_black", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap bkgoff
        {
            get
            {
                object obj = ResourceManager.GetObject("bkgoff", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap bkgon
        {
            get
            {
                object obj = ResourceManager.GetObject("bkgon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap decrease
        {
            get
            {
                object obj = ResourceManager.GetObject("decrease", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap direct
        {
            get
            {
                object obj = ResourceManager.GetObject("direct", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap do_down
        {
            get
            {
                object obj = ResourceManager.GetObject("do_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap do_open
        {
            get
            {
                object obj = ResourceManager.GetObject("do_open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap do_up
        {
            get
            {
                object obj = ResourceManager.GetObject("do_up", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_变量
        {
            get
            {
                object obj = ResourceManager.GetObject("e_变量", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_图片
        {
            get
            {
                object obj = ResourceManager.GetObject("e_图片", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_形状
        {
            get
            {
                object obj = ResourceManager.GetObject("e_形状", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_文本
        {
            get
            {
                object obj = ResourceManager.GetObject("e_文本", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_线条
        {
            get
            {
                object obj = ResourceManager.GetObject("e_线条", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_线条1
        {
            get
            {
                object obj = ResourceManager.GetObject("e_线条1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_组合
        {
            get
            {
                object obj = ResourceManager.GetObject("e_组合", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap e_表格
        {
            get
            {
                object obj = ResourceManager.GetObject("e_表格", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap export
        {
            get
            {
                object obj = ResourceManager.GetObject("export", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap fensan
        {
            get
            {
                object obj = ResourceManager.GetObject("fensan", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap fontbold
        {
            get
            {
                object obj = ResourceManager.GetObject("fontbold", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap fontdecrease
        {
            get
            {
                object obj = ResourceManager.GetObject("fontdecrease", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap fontincrease
        {
            get
            {
                object obj = ResourceManager.GetObject("fontincrease", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap fontunderline
        {
            get
            {
                object obj = ResourceManager.GetObject("fontunderline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap hangju
        {
            get
            {
                object obj = ResourceManager.GetObject("hangju", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_addhead
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_addhead", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_reset
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_reset", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_undo
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_undo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap label
        {
            get
            {
                object obj = ResourceManager.GetObject("label", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap man
        {
            get
            {
                object obj = ResourceManager.GetObject("man", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap mulselect
        {
            get
            {
                object obj = ResourceManager.GetObject("mulselect", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_01
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_01", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_2dbarcode
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_2dbarcode", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_barcode_white
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_barcode_white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_dataimport_white
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_dataimport_white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_img_white
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_img_white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_line_white
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_line_white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap newlabel_insert_table_white
        {
            get
            {
                object obj = ResourceManager.GetObject("newlabel_insert_table_white", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap no_contents
        {
            get
            {
                object obj = ResourceManager.GetObject("no_contents", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap pages
        {
            get
            {
                object obj = ResourceManager.GetObject("pages", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap paperBkg
        {
            get
            {
                object obj = ResourceManager.GetObject("paperBkg", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string PartnerID
        {
            get
            {
                return ResourceManager.GetString("PartnerID", resourceCulture);
            }
        }

        internal static string PartnerName
        {
            get
            {
                return ResourceManager.GetString("PartnerName", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap paste
        {
            get
            {
                object obj = ResourceManager.GetObject("paste", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap printdirection
        {
            get
            {
                object obj = ResourceManager.GetObject("printdirection", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap pull
        {
            get
            {
                object obj = ResourceManager.GetObject("pull", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap pullh
        {
            get
            {
                object obj = ResourceManager.GetObject("pullh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap pullre
        {
            get
            {
                object obj = ResourceManager.GetObject("pullre", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap pullv
        {
            get
            {
                object obj = ResourceManager.GetObject("pullv", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap qrcode
        {
            get
            {
                object obj = ResourceManager.GetObject("qrcode", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap refresh
        {
            get
            {
                object obj = ResourceManager.GetObject("refresh", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap removew
        {
            get
            {
                object obj = ResourceManager.GetObject("removew", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap share_gray
        {
            get
            {
                object obj = ResourceManager.GetObject("share_gray", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap share_yellow
        {
            get
            {
                object obj = ResourceManager.GetObject("share_yellow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 删除
        {
            get
            {
                object obj = ResourceManager.GetObject("删除", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 删除数据库连接
        {
            get
            {
                object obj = ResourceManager.GetObject("删除数据库连接", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 坐标
        {
            get
            {
                object obj = ResourceManager.GetObject("坐标", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 坐标DN
        {
            get
            {
                object obj = ResourceManager.GetObject("坐标DN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 数据库2
        {
            get
            {
                object obj = ResourceManager.GetObject("数据库2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap 模板
        {
            get
            {
                object obj = ResourceManager.GetObject("模板", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
