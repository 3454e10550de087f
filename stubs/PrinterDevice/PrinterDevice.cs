/*
 * Stand-in for a label printer (T20/DPrinter byte protocol) on the far side of a USB or Bluetooth
 * channel, listening on 127.0.0.1. It takes the bytes the device classes send, decodes each page
 * image into its dot rows, and answers as a printer does: 1E 02 status to 10 04 xx, 1E 06 name to
 * 10 07 01, 1E 08 model to 10 07 04, 1E 0A version to 10 07 03, 1E 01 count after each page
 * (0C), 1E 05 to the cancel 10 05 01, and the 1E 09/0B/0C/0D/0E settings to the 10 1B .. 10 5x
 * queries. SetStatus changes the paper/cover state and reports it at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PrinterDevice
{
    public class PrinterDevice : IDisposable
    {
        public string Name = "T20-STANDIN";
        public string Style = "T20-48-203-21";
        public string Version = "V1.0";
        public byte Battery = 90, Density = 6, Speed = 3, GapType = 2;

        /// <summary>Printed pages, each as its dot rows (bytes, MSB = leftmost dot).</summary>
        public readonly List<List<byte[]>> Pages = new List<List<byte[]>>();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<NetworkStream> clients = new List<NetworkStream>();
        private byte status;
        private volatile bool stopped;

        public PrinterDevice()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void SetStatus(byte st)
        {
            status = st;
            lock (clients)
            {
                foreach (var c in clients) Reply(c, 0x1E, 0x02, st, 0x00);
            }
        }

        private void Accept()
        {
            try
            {
                while (!stopped)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            var ns = client.GetStream();
            lock (clients) clients.Add(ns);
            var pending = new List<byte>();
            var buf = new byte[4096];
            try
            {
                int n;
                while ((n = ns.Read(buf, 0, buf.Length)) > 0)
                {
                    pending.AddRange(buf.Take(n));
                    int used;
                    while (pending.Count > 0 && (used = Handle(ns, pending)) > 0)
                    {
                        pending.RemoveRange(0, used);
                    }
                }
            }
            catch (Exception) { }
            lock (clients) clients.Remove(ns);
            client.Close();
        }

        private static void Reply(NetworkStream ns, params byte[] b)
        {
            try { ns.Write(b, 0, b.Length); } catch (Exception) { }
        }

        private static byte[] Text(byte code, string s, bool withLen, bool zeroEnd)
        {
            var b = new List<byte> { 0x1E, code };
            if (withLen) b.Add((byte)s.Length);
            b.AddRange(Encoding.ASCII.GetBytes(s));
            if (zeroEnd) b.Add(0);
            return b.ToArray();
        }

        /// <summary>
        /// Handles the command at the start of p; returns the bytes it used, 0 when more are
        /// needed. Unknown bytes are skipped one at a time.
        /// </summary>
        private int Handle(NetworkStream ns, List<byte> p)
        {
            switch (p[0])
            {
                case 0x10:
                    if (p.Count < 3) return 0;
                    if (p[1] == 0x04) { Reply(ns, 0x1E, 0x02, status, 0x00); return 3; }
                    if (p[1] == 0x05) { Reply(ns, 0x1E, 0x05, 0x00); return 3; }
                    if (p[1] == 0x07)
                    {
                        if (p[2] == 0x01) Reply(ns, Text(0x06, Name, true, false));
                        else if (p[2] == 0x04) Reply(ns, Text(0x08, Style, true, false));
                        else if (p[2] == 0x03) Reply(ns, Text(0x0A, Version, false, true));
                        return 3;
                    }
                    if (p[1] == 0x1B)
                    {
                        if (p.Count < 11) return 0;
                        switch (p[10])
                        {
                            case 0x52: Reply(ns, 0x1E, 0x09, Battery); break;
                            case 0x53: Reply(ns, 0x1E, 0x0E, Density); break;
                            case 0x54: Reply(ns, 0x1E, 0x0B, Speed); break;
                            case 0x55: Reply(ns, 0x1E, 0x0C, GapType); break;
                            case 0x56: Reply(ns, 0x1E, 0x0D, Battery, Density, Speed, GapType); break;
                        }
                        return 11;
                    }
                    return 1;
                case 0x1D: // 1D 28 4B 03 00 p 30 v: set gap/density/speed; 1D 28 48 02 00 p 30: query
                    if (p.Count < 7) return 0;
                    if (p[2] == 0x4B)
                    {
                        if (p.Count < 8) return 0;
                        if (p[5] == 0x33) GapType = p[7];
                        else if (p[5] == 0x30) Density = (byte)(p[7] + 1);
                        else if (p[5] == 0x31) Speed = (byte)(p[7] + 1);
                        return 8;
                    }
                    return 7;
                case 0x17:
                    return T20Page(ns, p);
                case 0x1B:
                    if (p.Count < 2) return 0;
                    return p[1] == 0x40 ? DPrinterPage(ns, p) : 1;
                default:
                    return 1;
            }
        }

        private void PageDone(NetworkStream ns, List<byte[]> rows)
        {
            int count;
            lock (Pages) { Pages.Add(rows); count = Pages.Count; }
            Reply(ns, 0x1E, 0x01, (byte)Math.Min(count, 255));
        }

        // 17 nL nH sL sH fw m L1 L2 D0..D3, body of D bytes, 0C
        private int T20Page(NetworkStream ns, List<byte> p)
        {
            if (p.Count < 13) return 0;
            int skip = p[3] | (p[4] << 8);
            int len = p[9] | (p[10] << 8) | (p[11] << 16) | (p[12] << 24);
            if (p.Count < 13 + len + 1) return 0;
            var rows = new List<byte[]>();
            for (int i = 0; i < skip; i++) rows.Add(new byte[0]);
            int k = 13, end = 13 + len;
            while (k < end)
            {
                byte op = p[k];
                if (op == 0x16) { int n = p[k + 1]; rows.Add(p.GetRange(k + 2, n).ToArray()); k += 2 + n; }
                else if (op == 0x15) { for (int i = 0; i < p[k + 1]; i++) rows.Add(new byte[0]); k += 2; }
                else if (op == 0x1A) { var last = rows.Last(); for (int i = 0; i < p[k + 1]; i++) rows.Add(last); k += 2; }
                else if (op == 0x18)
                {
                    var row = new List<byte>();
                    k++;
                    while (p[k] != 0)
                    {
                        if ((p[k] & 0x80) != 0) { row.AddRange(Enumerable.Repeat(p[k + 1], p[k] & 0x7F)); k += 2; }
                        else { row.AddRange(p.GetRange(k + 1, p[k])); k += 1 + p[k]; }
                    }
                    rows.Add(row.ToArray());
                    k++;
                }
                else k++;
            }
            PageDone(ns, rows);
            return end + 1;
        }

        // 1B 40 1F 27 01 30 88, rows (1B 4A n, 1F 2E n, 1F 2B s l .., 1F 2A l ..), 0C
        private int DPrinterPage(NetworkStream ns, List<byte> p)
        {
            var rows = new List<byte[]>();
            int k = 7;
            while (true)
            {
                if (k >= p.Count) return 0;
                byte op = p[k];
                if (op == 0x0C) break;
                if (k + 2 >= p.Count) return 0;
                if (op == 0x1B) { for (int i = 0; i < p[k + 2]; i++) rows.Add(new byte[0]); k += 3; }
                else if (op == 0x1F && p[k + 1] == 0x2E) { var last = rows.Last(); for (int i = 0; i < p[k + 2]; i++) rows.Add(last); k += 3; }
                else if (op == 0x1F && p[k + 1] == 0x2A)
                {
                    int n = p[k + 2];
                    if (k + 3 + n > p.Count) return 0;
                    rows.Add(p.GetRange(k + 3, n).ToArray());
                    k += 3 + n;
                }
                else if (op == 0x1F && p[k + 1] == 0x2B)
                {
                    if (k + 3 >= p.Count) return 0;
                    int s = p[k + 2], n = p[k + 3];
                    if (k + 4 + n > p.Count) return 0;
                    rows.Add(new byte[s].Concat(p.GetRange(k + 4, n)).ToArray());
                    k += 4 + n;
                }
                else k++;
            }
            PageDone(ns, rows);
            return k + 1;
        }

        public void Dispose()
        {
            stopped = true;
            listener.Stop();
            lock (clients)
            {
                foreach (var c in clients) c.Close();
            }
        }
    }
}
