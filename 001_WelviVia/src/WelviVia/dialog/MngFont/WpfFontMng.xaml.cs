/*
 * Previews a chosen font and sample text on a 64 by 32 test label, one line per font size. On
 * load, the font combo box is filled and the other controls get their defaults. The preview button
 * builds a fresh label, stacks ten text elements down it, renders the label and shows the result
 * in the image. The global DrawsBase.ForPrint flag is turned off while the preview is built and
 * restored afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using PelriRio;
using PelriRio.core;
using PelriRio.draws;
using PelriRio.Utils;

namespace WelviVia.dialog.MngFont
{
    /// <summary>
    /// WpfFontMng.xaml 的交互逻辑
    /// </summary>
    public partial class WpfFontMng : Window
    {
        public System.Collections.Generic.List<string> FontNameList { get; set; } = new System.Collections.Generic.List<string>();
        public WpfFontMng()
        {
            InitializeComponent();
        }
        private LabelModel labelTest;
        private string testText;
        private string testFontName;
        private void OnBtnPreview(object sender, RoutedEventArgs e)
        {
            labelTest = new LabelModel("TEST", 64, 32);
            testText = MComboBoxText.Text;
            testFontName = MComboBoxFont.Text;
            // The global flag is saved here so its previous value can be restored after rendering.
            bool forPrint = DrawsBase.ForPrint;
            DrawsBase.ForPrint = false;
            float y = 1;
            // i runs from 6 to 15, giving ten lines. findex counts down from Length-7 to
            // Length-16, so fontSIZEs needs at least 16 entries. With 20 entries, the indices run
            // from 13 down to 4.
            for (int i = 6; i < 16; i++)
            {
                int findex = DrawsFont.fontSIZEs.Length - 1 - i;
                // Each line is labelled with the size's tip and paud values ahead of the sample
                // text.
                string printString = DrawsFont.fontSIZEs[findex].tip + "(" + DrawsFont.fontSIZEs[findex].paud + ")" + this.testText;
                ElementText element = new ElementText(labelTest, printString, 1, y, 10, 10, 0, 0, 1)
                {
                    FontName = this.testFontName,
                    FontSizeStyle = 2,
                    FontIndex = findex,
                    AutoWidth = true,
                    AutoHeight = true,
                    TextMode = 0,
                    DrawCharMode = MComboBoxMode.SelectedIndex,
                };
                labelTest.AddElement(element);
                element.data = printString;
                // Rendering fills normalBmp, whose height decides where the next line starts.
                element.BuildBitmap(false);
                // The next line starts below this one plus a gap of 2, and the cast truncates. A
                // converted height of 3.7 moves y from 1 to 6.
                y = y + (int)UnitConvert.PrintPX2mm(element.normalBmp.Height) + 2;
            }
            Bitmap bmp = labelTest.BuildLabelPrintBitmap(BuildMode.PRINT, 0, 0, 64, 32);
            // The GDI bitmap is converted so the WPF Image control can show it.
            TextView.Source = BRAVATIXBitmapImage.BitmapToBitmapImage(bmp);
            bmp.Dispose();
            DrawsBase.ForPrint = forPrint;
        }

        private void OnBtnPrint(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource is set after the list is filled because a plain List does not report
            // changes.
            FontNameList.Clear();
            FontNameList.AddRange(FontHelper.LoadFontNameList());
            MComboBoxFont.ItemsSource = FontNameList;
            MComboBoxText.SelectedIndex = 0;
            MComboBoxMode.SelectedIndex = 0;
            MNumUpDnSize.Value = 8;
        }
    }
}
