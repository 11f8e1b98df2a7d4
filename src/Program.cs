/*
 * Moves and resizes top-level windows on one monitor so that none of them extends under a vertical
 * dock bar. Main first claims a named mutex so only one copy runs, and records the process IDs of
 * the dock's own processes. It then takes the dock's x, width and side from the dock's window,
 * else from three command-line arguments, else from defaults, in that order. InitScreen stores the
 * dock's monitor and work area in static fields. A single EnumWindows pass reads those fields to
 * shift or narrow each qualifying window beside the dock, and the program exits.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

internal class Program
{
    private delegate bool EnumWindowsProc(nint hwnd, nint lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT { public int L, T, R, B; }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT { public int X, Y; }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct MONITORINFO
    {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }

    [DllImport("user32.dll")] static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, nint lParam);
    [DllImport("user32.dll")] static extern bool GetWindowRect(nint h, out RECT r);
    [DllImport("user32.dll")] static extern bool SetWindowPos(nint h, nint a, int x, int y, int w, int h2, uint f);
    [DllImport("user32.dll")] static extern bool IsWindowVisible(nint h);
    [DllImport("user32.dll")] static extern int GetWindowLong(nint h, int n);
    [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(nint h, out uint p);
    [DllImport("user32.dll")] static extern bool ShowWindow(nint h, int n);
    [DllImport("user32.dll")] static extern nint MonitorFromWindow(nint hwnd, uint flags);
    [DllImport("user32.dll")] static extern nint MonitorFromPoint(POINT pt, uint flags);
    [DllImport("user32.dll", CharSet = CharSet.Auto)] static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);
    [DllImport("user32.dll")] static extern bool IsZoomed(nint hwnd);

    const uint SWP_FLAGS = 0x0014;
    /// <summary>
    /// Only dockY has a starting value of 100; the dock-window path replaces it with the dock's
    /// vertical centre, while the other paths keep 100.
    /// </summary>
    static int dockX, dockW, dockY = 100;
    /// <summary>
    /// Any value other than "right" is handled as a left dock by the overlap and resize code.
    /// </summary>
    static string dockSide;
    /// <summary>
    /// Both are written once by InitScreen before enumeration and read by every callback.
    /// </summary>
    static RECT workRect;
    static nint dockMonitor = IntPtr.Zero;

    /// <summary>
    /// Windows owned by these processes, the dock itself included, are never moved.
    /// </summary>
    static HashSet<int> skipPids = new();

    static void InitScreen()
    {
        // The monitor is picked from a point at the dock's centre (y = 100 where only its x is
        // known, from the arguments or the defaults); flag 2 returns the nearest monitor when the
        // point is off-screen.
        var pt = new POINT { X = dockX + dockW / 2, Y = dockY };
        dockMonitor = MonitorFromPoint(pt, 2);
        var mi = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
        GetMonitorInfo(dockMonitor, ref mi);
        workRect = mi.rcWork;
    }

    static void Main(string[] args)
    {
        // The mutex is held until Main returns, so a second copy started meanwhile sees createdNew
        // false and exits at once.
        using var mu = new Mutex(true, @"WindowMonitor_SingleInstance", out bool createdNew);
        if (!createdNew) return;

        // 跳过顶部工具窗口所属进程
        foreach (var pname in new[] { "nw", "DoneWell" })
        {
            foreach (var p in System.Diagnostics.Process.GetProcessesByName(pname))
                skipPids.Add(p.Id);
        }

        // 查找停靠栏窗口位置
        System.Diagnostics.Process? dockProc = null;
        RECT dockRect = new();
        foreach (var pname in new[] { "nw", "DoneWell" })
        {
            foreach (var p in System.Diagnostics.Process.GetProcessesByName(pname))
            {
                // The first main window that passes the size test is taken as the dock, and the
                // check after the inner loop stops the outer loop as well.
                if (p.MainWindowHandle == IntPtr.Zero) continue;
                if (!GetWindowRect(p.MainWindowHandle, out var r)) continue;
                int w = r.R - r.L, h = r.B - r.T;
                // 停靠栏条件：高 > 500，宽 150-350（排除全屏透明窗口）
                if (w >= 150 && w <= 350 && h > 500)
                {
                    dockProc = p;
                    dockRect = r;
                    break;
                }
            }
            if (dockProc != null) break;
        }

        // 步骤1：尝试从停靠栏窗口直接获取坐标（最可靠）
        if (dockProc != null)
        {
            dockX = dockRect.L;
            dockW = dockRect.R - dockRect.L;
            int dockH = dockRect.B - dockRect.T;
            var dp = new POINT { X = dockX + dockW / 2, Y = dockRect.T + dockH / 2 };
            dockY = dp.Y;
            nint mon = MonitorFromPoint(dp, 2);
            var mi = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            if (GetMonitorInfo(mon, ref mi))
            {
                int workCenter = (mi.rcWork.L + mi.rcWork.R) / 2;
                // Example: a work area from 0 to 1920 has its centre at 960, and a dock at x 1680
                // with width 240 has its centre at 1800, so it is on the right.
                dockSide = (dockX + dockW / 2) < workCenter ? "left" : "right";
            }
            else
            {
                // Without monitor info, a dock starting less than 200 pixels from x = 0 counts as
                // left.
                dockSide = dockX < 200 ? "left" : "right";
            }
        }
        else if (args.Length >= 3)
        {
            // 步骤2：命令行参数兜底（后退防线）
            dockX = int.Parse(args[0]);
            dockW = int.Parse(args[1]);
            // The arguments are read in the order x, width, side.
            dockSide = args[2];
        }
        else
        {
            dockX = 0; dockW = 240; dockSide = "left";
        }

        // 初始化屏幕参数
        InitScreen();

        EnumWindows((hwnd, lParam) =>
        {
            try
            {
                if (!IsWindowVisible(hwnd)) return true;

                int style = GetWindowLong(hwnd, -16);
                // Windows with bit 0x00200000 set in the value read at index -16 are left alone.
                if ((style & 0x00200000) != 0) return true;

                GetWindowThreadProcessId(hwnd, out uint pid);
                if (skipPids.Contains((int)pid)) return true;

                // 排除停靠栏所在屏幕外的窗口
                nint winMon = MonitorFromWindow(hwnd, 2);
                // Windows are compared with the monitor InitScreen found from the dock's centre,
                // so windows on other screens are never touched.
                if (winMon != dockMonitor) return true;

                if (!GetWindowRect(hwnd, out var r)) return true;
                int w = r.R - r.L, h = r.B - r.T;
                // Windows smaller than 50 pixels in either direction are ignored.
                if (w < 50 || h < 50) return true;

                // 右侧停靠栏：判断窗口右边缘是否在停靠栏区域
                // 左侧停靠栏：判断窗口左边缘是否在停靠栏区域
                bool overlaps = dockSide == "right"
                    ? r.R > dockX
                    : r.L < dockX + dockW;
                // Only horizontal edges are tested, so a window counts as covering the dock
                // whatever its vertical position.
                if (!overlaps) return true;

                // 最大化先还原再贴边（用窗口所在屏幕的工作区）
                bool maximized = IsZoomed(hwnd);
                if (maximized)
                {
                    ShowWindow(hwnd, 9); // SW_RESTORE
                    // The pause gives the restore time to take effect before the rectangle is read
                    // again.
                    Thread.Sleep(80);
                    GetWindowRect(hwnd, out r);
                }

                if (dockSide == "right")
                {
                    // The right edge is pulled to the dock's left edge. For example, a window at L
                    // 1000 with dockX 1680 becomes 680 wide. A maximized window instead starts at
                    // the work area's corner and spans its full height.
                    int x = maximized ? workRect.L : r.L;
                    int y = maximized ? workRect.T : r.T;
                    int nw = dockX - x;
                    int nh = maximized ? (workRect.B - workRect.T) : (r.B - r.T);
                    // Windows that would end up 200 pixels wide or narrower are left unchanged.
                    if (nw > 200)
                        SetWindowPos(hwnd, IntPtr.Zero, x, y, nw, nh, SWP_FLAGS);
                }
                else
                {
                    // The left edge is pushed to the dock's right edge and the right edge is kept.
                    // For example, with dockX 0 and width 240, a window spanning 100 to 900
                    // becomes x 240 and width 660.
                    int x = dockX + dockW;
                    int y = maximized ? workRect.T : r.T;
                    int nw = maximized ? (workRect.R - x) : (r.R - x);
                    int nh = maximized ? (workRect.B - workRect.T) : (r.B - r.T);
                    if (nw > 200)
                        SetWindowPos(hwnd, IntPtr.Zero, x, y, nw, nh, SWP_FLAGS);
                }
            }
            catch { }
            // Every path returns true, including after a swallowed exception, so EnumWindows goes
            // on through all top-level windows.
            return true;
        }, IntPtr.Zero);
    }
}
