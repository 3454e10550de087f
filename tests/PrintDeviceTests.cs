// A print job's pages sent by the device classes through the USB and Bluetooth channels to the
// printer stand-in (stubs/PrinterDevice), and the printer's replies as the channel's states.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelriRio.core;
using PelriRio.Print;
using PelriRio.Print.Channel;
using PelriRio.Print.Flow;
using PrinterDevice;
using Xunit;

namespace Tests
{
    [Collection("print")]
    public class PrintDeviceTests
    {
        class Replies : CPrintCallback
        {
            public readonly List<int> Finished = new List<int>();
            public bool All;
            public override void OnPrinterStatus(BRAVATIXPrintFlow f, PrinterState s, object o) { }
            public override void OnPrintProgress(BRAVATIXPrintFlow f, PrintProgress p, object o) { }
            public override void OnPrintFlowctrl(BRAVATIXPrintFlow f, PrintFlowctrl c, object o) { }
            public override bool OnProgressFinishAll(BRAVATIXPrintFlow f, bool b) { All = true; return true; }
            public override void OnProgressFinishPage(BRAVATIXPrintFlow f, int page) { lock (Finished) Finished.Add(page); }
            public override void OnPrintError(BRAVATIXPrintFlow f, string m) { }
            public override void OnPrintRespond(BRAVATIXPrintFlow f, int r, string m) { }
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
        }

        [Fact]
        public void UsbJobPrintsTwoSerialPagesAndReadsReadyDoneAndCancel()
        {
            using (var printer = new PrinterDevice.PrinterDevice())
            {
                var ch = new StandInUsbChannel(printer.Port, printer.Name) { MUsePrinterType = PrinterType.T20 };
                var replies = new Replies();
                ch.MCallback = replies;
                BRAVATIXChannelUsb.TUsbOnlinePrinter["standin"] = ch;
                try
                {
                    Assert.Same(ch, BRAVATIXChannelUsb.Get(printer.Name));
                    Assert.True(ch.OpenPrinter(false));
                    WaitFor(() => ch.m_MAXDOT != 0);
                    Assert.Equal(203, ch.m_DPI);
                    Assert.True(ch.m_COMPRESS);

                    var task = PrintPagesTests.SerialTask(2);
                    var pp = ThreadPreparePrintPages.GetInstance();
                    pp.StartPrepare(task, null);
                    for (int i = 1; i <= 2; i++)
                    {
                        var page = PrintPagesTests.Take(pp);
                        Assert.True(ch.PrintLabel(page, page.m_bmp.Width, page.m_bmp.Height, 2, i));
                    }
                    pp.Reset();
                    WaitFor(() => replies.All);
                    Assert.Equal(0u, ch.status);
                    Assert.Equal(new[] { 1, 2 }, replies.Finished);
                    Assert.True(replies.All);
                    Assert.Equal(2, printer.Pages.Count);
                    Assert.Contains(printer.Pages[0], r => r.Any(b => b != 0));
                    Assert.False(printer.Pages[0].Zip(printer.Pages[1], (a, b) => a.SequenceEqual(b)).All(x => x));

                    ch.CancelPrinting();
                    ch.SendCancelPrint();
                    WaitFor(() => ch.hasRespondCancel);
                    Assert.True(ch.hasRespondCancel);

                    printer.SetStatus(1);
                    WaitFor(() => ch.isstopwritedata);
                    Assert.Equal(1u, ch.status);
                }
                finally
                {
                    ch.ClosePrinter();
                    BRAVATIXChannelUsb.TUsbOnlinePrinter.Remove("standin");
                }
            }
        }

        [Fact]
        public void SppJobPrintsOnDPrinterWithoutStrayBytes()
        {
            using (var printer = new PrinterDevice.PrinterDevice())
            {
                var ch = new StandInSppChannel(printer.Port, printer.Name) { MUsePrinterType = PrinterType.DPrinter };
                var replies = new Replies();
                ch.MCallback = replies;
                try
                {
                    Assert.True(ch.OpenPrinter(false));
                    Assert.True(ch.Connected);
                    var bmp = new System.Drawing.Bitmap(32, 6);
                    using (var g = System.Drawing.Graphics.FromImage(bmp))
                    {
                        g.Clear(System.Drawing.Color.White);
                        g.FillRectangle(System.Drawing.Brushes.Black, 8, 2, 16, 3);
                    }
                    var page = new PelriRio.Bean.BeanPage { m_bmp = bmp };
                    var sent = new List<byte>();
                    ch.BuildLabelPrintSendData(0, 203, bmp, 32, 6, 1, 1, sent);
                    Assert.Equal("1B 40 1F 27 01 30 88 1B 4A 02 1F 2A 03 00 FF FF 1F 2E 02 1B 4A 01 0C",
                        string.Join(" ", sent.Select(b => b.ToString("X2"))));

                    Assert.True(ch.PrintLabel(page, 32, 6, 1, 1));
                    WaitFor(() => replies.All);
                    Assert.Equal(new[] { 1 }, replies.Finished);
                    Assert.Equal(6, printer.Pages[0].Count);
                }
                finally
                {
                    ch.ClosePrinter();
                }
            }
        }

        [Fact]
        public void SppOpenedOnlyToCheckClosesItself()
        {
            using (var printer = new PrinterDevice.PrinterDevice())
            {
                var ch = new StandInSppChannel(printer.Port, printer.Name) { MUsePrinterType = PrinterType.DPrinter };
                Assert.True(ch.OpenPrinter(true));
                Assert.True(ch.Connected);
                WaitFor(() => !ch.Connected);
                WaitFor(() => !ch.Connected);
                Assert.False(ch.Connected);
            }
        }
    }
}
