/*
 * Parses a compact, SVG-path-like command string (M, L, H, V, C, S, Z, with upper case absolute
 * and lower case relative) into THzCmd lists, writes such lists back to text, and strokes them
 * onto a Graphics. GenCmdsZimo turns every relative coordinate into an absolute one as it parses,
 * so DrawHz can treat upper- and lower-case letters alike. Numbers are split by GetArgs on commas,
 * spaces and minus signs.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using PelriRio.Utils;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace PelriRio.draws
{
    class HzGraph
    {
        public HzGraph()
        {
        }

        /// <summary>
        /// Keeps the current point in offx/offy and turns each command's stored absolute points
        /// into GraphicsPath segments starting from that point. The width and height arguments are
        /// not read.
        /// </summary>
        internal void DrawHz(Graphics mg, String hzscript, int width, int height, Pen pen)
        {
            THzCmds cmds = GenCmdsZimo(hzscript);
            float offx = 0, offy = 0;
            GraphicsPath path = new GraphicsPath();
            for (int i = 0; i < cmds.cmds.Count; i++)
            {
                THzCmd cmd = cmds.cmds[i];
                PointF pt, pt2, pt3;
                switch (cmd.cmd)
                {
                    // Moving starts a new figure without drawing, so the next line segment begins
                    // at this point.
                    case 'M':
                    case 'm':
                        {
                            path.StartFigure();
                            pt = cmd.pts[0];
                            offx = pt.X;
                            offy = pt.Y;
                        }
                        break;
                    case 'L':
                    case 'l':
                        {
                            pt = cmd.pts[0];
                            path.AddLine(offx, offy, pt.X, pt.Y);
                            offx = pt.X;
                            offy = pt.Y;
                        }
                        break;
                    // A horizontal line keeps the current Y and takes only X from the point. The
                    // vertical case below mirrors this.
                    case 'H':
                    case 'h':
                        {
                            pt = cmd.pts[0];
                            path.AddLine(offx, offy, pt.X, offy);
                            offx = pt.X;
                        }
                        break;
                    case 'V':
                    case 'v':
                        {
                            pt = cmd.pts[0];
                            path.AddLine(offx, offy, offx, pt.Y);
                            offy = pt.Y;
                        }
                        break;
                    // The first two points are the control points and the third is the end point,
                    // which becomes the current point.
                    case 'C':
                    case 'c':
                        {
                            pt = cmd.pts[0];
                            pt2 = cmd.pts[1];
                            pt3 = cmd.pts[2];
                            path.AddBezier(offx, offy, pt.X, pt.Y, pt2.X, pt2.Y, pt3.X, pt3.Y);
                            offx = pt3.X;
                            offy = pt3.Y;
                        }
                        break;
                    case 'S':
                    case 's':
                        {
                            pt = cmd.pts[0];
                            pt2 = cmd.pts[1];
                            float cx = offx, cy = offy;
                            // The first control point reflects the previous curve's last control
                            // point across the current point, found at Count-2 in both a C record
                            // (3 points) and an S record (2 points). Example: current point
                            // (10,10) and previous control (8,6) give (12,14). Without a previous
                            // curve, the current point itself is used.
                            THzCmd prev = i > 0 ? cmds.cmds[i - 1] : null;
                            if (prev != null && "CcSs".IndexOf(prev.cmd) >= 0)
                            {
                                PointF pc = prev.pts[prev.pts.Count - 2];
                                cx = 2 * offx - pc.X;
                                cy = 2 * offy - pc.Y;
                            }
                            path.AddBezier(offx, offy, cx, cy, pt.X, pt.Y, pt2.X, pt2.Y);
                            offx = pt2.X;
                            offy = pt2.Y;
                        }
                        break;
                    case 'z':
                    case 'Z':
                        {
                            // Closes the figure but leaves offx/offy unchanged.
                            path.CloseFigure();
                            break;
                        }
                    // Any other letter is skipped.
                    default: continue;
                }

            }
            // Closes every figure that is still open, so open outlines are also stroked as closed
            // shapes.
            path.CloseAllFigures();
            mg.DrawPath(pen, path);
            path.Dispose();
        }

        /// <summary>
        /// Writes each command letter followed by its stored points with two decimals, all
        /// separated by commas. The points are the absolute ones from parsing, even after a
        /// lower-case letter.
        /// </summary>
        public String GenFromCmds(THzCmds cmds)
        {
            String szRsp = "";

            int i, j;
            for (i = 0; i < cmds.cmds.Count; i++)
            {
                THzCmd cmd = cmds.cmds[i];
                szRsp += cmd.cmd;
                for (j = 0; j < cmd.pts.Count; j++)
                {
                    PointF pt = cmd.pts[j];
                    if (j > 0)
                    {
                        szRsp += ",";
                    }
                    szRsp += pt.X.ToString("F2") + "," + pt.Y.ToString("F2");
                }
            }
            return szRsp;
        }


        /// <summary>
        /// Reads one letter, takes the text up to the next letter as its numbers, and adds the
        /// points. Spaces before a letter are skipped. Z and z carry no numbers.
        /// </summary>
        public THzCmds GenCmdsZimo(String zimo)
        {
            // Args is reused for every command and is not cleared, so a command with fewer numbers
            // sees leftovers from earlier commands in the unused slots.
            float[] Args = new float[10];
            float offx = 0, offy = 0;

            char cmd, t;

            int i;
            String szArg;

            THzCmds cmds = new THzCmds();

            while (zimo.Length > 0)
            {
                cmd = zimo[0];
                zimo = zimo.Substring(1);
                if (cmd == ' ') { continue; }

                THzCmd CMD = new THzCmd();
                CMD.cmd = cmd;

                if (cmd != 'z' && cmd != 'Z')
                {
                    // The search for the next letter starts at index 1 and runs to the end of the
                    // string. Example: after "M", from "10,20L5,5" it stops at 'L', so szArg is
                    // "10,20" and "L5,5" stays for the next pass.
                    i = 1;
                    do
                    {
                        t = i < zimo.Length ? zimo[i] : '\0'; i++;

                        if ((t >= 'a' && t <= 'z') || (t >= 'A' && t <= 'Z')) { break; }

                    } while (t != 0);
                    szArg = zimo.Substring(0, i - 1);
                    zimo = zimo.Substring(i - 1);
                    GetArgs(szArg, Args);
                }
                PointF pt;
                switch (cmd)
                {
                    case 'L': case 'M':
                        {
                            offx = Args[0];
                            offy = Args[1];
                            pt = new PointF() { X = Args[0], Y = Args[1] };
                            CMD.pts.Add(pt);
                        }
                        break;
                    // Relative forms add the numbers to the running current point, so the stored
                    // points are absolute. Example: after M10,10, "l5,0" stores (15,10).
                    case 'l': case 'm':
                        {
                            offx += Args[0];
                            offy += Args[1];
                            pt = new PointF() { X = offx, Y = offy };
                            CMD.pts.Add(pt);
                        }
                        break;
                    case 'H':
                        {
                            offx = Args[0];
                            pt = new PointF() { X = offx, Y = offy };
                            CMD.pts.Add(pt);
                        }
                        break;
                    case 'h':
                        {
                            offx += Args[0];
                            pt = new PointF() { X = offx, Y = offy };
                            CMD.pts.Add(pt);
                        }
                        break;
                    case 'V':
                        {
                            offy = Args[0];
                            pt = new PointF() { X = offx, Y = offy };
                            CMD.pts.Add(pt);
                        }
                        break;
                    case 'v':
                        {
                            offy += Args[0];
                            pt = new PointF() { X = offx, Y = offy };
                            CMD.pts.Add(pt);
                        }
                        break;
                    case 'C':
                        {
                            pt = new PointF() { X = Args[0], Y = Args[1] };
                            CMD.pts.Add(pt);
                            pt = new PointF() { X = Args[2], Y = Args[3] };
                            CMD.pts.Add(pt);
                            pt = new PointF() { X = Args[4], Y = Args[5] };
                            CMD.pts.Add(pt);
                            offx = Args[4];
                            offy = Args[5]; ;
                        }
                        break;
                    // All three points are offset from the same start point, and the current point
                    // moves only after all three are computed.
                    case 'c':
                        {
                            pt = new PointF() { X = Args[0] + offx, Y = Args[1] + offy };
                            CMD.pts.Add(pt);
                            pt = new PointF() { X = Args[2] + offx, Y = Args[3] + offy };
                            CMD.pts.Add(pt);
                            pt = new PointF() { X = Args[4] + offx, Y = Args[5] + offy };
                            CMD.pts.Add(pt);
                            offx = Args[4] + offx;
                            offy = Args[5] + offy; ;
                        }
                        break;
                    case 'S':
                        {
                            pt = new PointF() { X = Args[0], Y = Args[1] };
                            CMD.pts.Add(pt);
                            pt = new PointF() { X = Args[2], Y = Args[3] };
                            CMD.pts.Add(pt);
                            offx = Args[2];
                            offy = Args[3]; ;
                        }
                        break;
                    case 's':
                        {
                            pt = new PointF(Args[0] + offx, Args[1] + offy);
                            CMD.pts.Add(pt);
                            pt = new PointF() { X = Args[2] + offx, Y = Args[3] + offy };
                            CMD.pts.Add(pt);
                            offx = Args[2] + offx;
                            offy = Args[3] + offy; ;
                        }
                        break;
                    case 'Z':
                        break;
                    case 'z':
                        break;
                }
                cmds.cmds.Add(CMD);
            }
            return (cmds);
        }


        /// <summary>
        /// Splits on a comma or a space, whichever comes first; a comma at index 0 is treated as
        /// absent. Each piece is then split on '-' so signs act as separators: "10-5" gives 10 and
        /// -5. Parsing uses InvariantCulture, so '.' is always the decimal point.
        /// </summary>
        private void GetArgs(String args, float[] PV)
        {
            int i = 0;
            try
            {
                while (args.Length > 0)
                {
                    int pos1 = args.IndexOf(',');
                    int pos2 = args.IndexOf(' ');

                    string args1;
                    if (pos1 > 0)
                    {
                        if (pos2 < 0 || pos2 > pos1)
                        {
                            args1 = FirstArg(ref args, ',');
                        }
                        else
                        {
                            args1 = FirstArg(ref args, ' ');
                        }
                    }
                    else
                    {
                        args1 = FirstArg(ref args, ' ');
                    }
                    String argx;
                    int sign = 1;
                    // Only the first part of a piece keeps a positive sign. A leading '-' yields
                    // an empty first part that is skipped, so "-5" gives -5.
                    while (args1.Length > 0)
                    {
                        argx = FirstArg(ref args1, '-');
                        if (argx.Length > 0) { PV[i++] = sign * float.Parse(argx, CultureInfo.InvariantCulture); }
                        sign = -1;
                    }
                }
            }
            catch (Exception E)
            {
                Clog.V(E.Message);
            }
        }

        /// <summary>
        /// Returns the text before the first v and leaves the rest in args, or returns all of args
        /// and empties it when there is no v.
        /// </summary>
        private string FirstArg(ref string args, char v)
        {
            int pos1 = args.IndexOf(v);
            if (pos1 < 0)
            {
                String str = args;
                args = "";
                return (str);
            }
            String arg1 = args.Substring(0, pos1);
            args = args.Substring(pos1 + 1);
            return (arg1);
        }
    }

    /// <summary>
    /// One parsed command: its letter and the absolute points it produced, which are one for M, L,
    /// H and V, three for C, and two for S.
    /// </summary>
    public class THzCmd
    {
        public char cmd;
        public List<PointF> pts = new List<PointF>();
    }


}
