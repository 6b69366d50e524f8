/*
 * Drives a USB HID robot through HidSharp. Connect finds the device by vendor and product id,
 * opens a stream, starts a reader thread and asks for power. Send packs a command byte and 16-bit
 * values into an output report. The reader decodes input reports into queued actions that Update
 * runs on the main thread, and Received there routes power, angle and adjustment values. The
 * stream field is the shared connection state, and null means disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using HidSharp;
using UnityEngine;

public class HidControl : MonoBehaviour {
    // 报告: [报告id 0, 命令, 两字节有符号数(高位在前)...]
    // 发送: Move(时间ms, 个数, (id, 角度)...), Outage(个数, id... 个数0为全部), ReadAngles, WriteAdjust(id, offset, min, max), ReadAdjust, Power
    // 接收: ReadAngles(id, 角度), ReadAdjust(id, offset, min, max), Power(电量)
    private const int VendorId = 0x0483, ProductId = 0x5750;
    /// <summary>
    /// The command byte goes at report offset 1, while offset 0 stays 0 as the report id.
    /// </summary>
    private const byte CmdMove = 1, CmdOutage = 2, CmdReadAngles = 3, CmdWriteAdjust = 4, CmdReadAdjust = 5, CmdPower = 6;
    public DeviceList deviceList = DeviceList.Local;
    public Action ConnectAction;
    public Action DisConnectAction;
    public Action<int> PowerRefreshAction;
    /// <summary>
    /// Volatile because both the reader thread and the main thread read it.
    /// </summary>
    private volatile HidStream stream;
    /// <summary>
    /// Carries results from the reader thread to Update; Send also uses it as its lock object.
    /// </summary>
    private readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();

    // keepOpen: 已连接时保持连接; false(连接按钮): 切换连接状态
    public void Connect(bool keepOpen) {
        // A local copy keeps the value steady even if Close clears the field meanwhile.
        HidStream s = stream;
        if (s != null) {
            if (!keepOpen) {
                Close(s);
            }
            return;
        }
        HidDevice d = deviceList.GetHidDeviceOrNull(VendorId, ProductId);
        // With no device, or when opening fails, the method returns silently and stays
        // disconnected.
        if (d == null || !d.TryOpen(out s)) {
            return;
        }
        // The one-second timeout is what makes ReadLoop send its idle power request.
        s.ReadTimeout = 1000;
        stream = s;
        if (ConnectAction != null) {
            ConnectAction();
        }
        // The thread gets s rather than the field, so it keeps to the stream it was started for.
        // As a background thread it does not keep the process alive.
        new Thread(() => ReadLoop(s)) { IsBackground = true }.Start();
        Send(CmdPower);
    }

    private void Close(HidStream s) {
        // A close queued by an older reader thread is ignored once a newer stream is current.
        if (stream != s) {
            return;
        }
        stream = null;
        s.Close();
        if (DisConnectAction != null) {
            DisConnectAction();
        }
    }

    private void OnDestroy() {
        if (stream != null) {
            stream.Close();
        }
    }

    /// <summary>
    /// Everything queued by the reader, including Close and its DisConnectAction, runs here on the
    /// main thread.
    /// </summary>
    private void Update() {
        Action a;
        while (events.TryDequeue(out a)) {
            a();
        }
    }

    // 读线程: 空闲一秒请求电量, 读失败即断开; 结果交给主线程
    private void ReadLoop(HidStream s) {
        byte[] r = new byte[s.Device.GetMaxInputReportLength()];
        while (true) {
            int n = 0;
            try {
                // Any exception other than a timeout leaves n at 0, which is handled like a
                // zero-length read.
                n = s.Read(r);
            } catch (TimeoutException) {
                Send(CmdPower);
                continue;
            } catch (Exception) {
            }
            if (n == 0) {
                events.Enqueue(() => Close(s));
                return;
            }
            // cmd, a and b are copied out before queueing because r is overwritten by the next
            // read.
            byte cmd = r[1];
            // For example, bytes 00 05 FF F6 at offsets 2–5 give a = 5 and b = -10.
            int a = Value(r, 0), b = Value(r, 1);
            events.Enqueue(() => Received(cmd, a, b));
        }
    }

    private void Received(byte cmd, int id, int v) {
        // When a Calibration object is found, angle and adjustment replies go to it; otherwise
        // angle replies go to the motor list, and adjustment replies are dropped.
        Calibration c = FindObjectOfType<Calibration>();
        if (cmd == CmdPower) {
            if (PowerRefreshAction != null) {
                PowerRefreshAction(id); // 电量在第一个值
            }
        } else if (cmd == CmdReadAngles) {
            if (c != null) {
                c.UpdateList(id, v);
            } else {
                Main.GetMain().motorList.SetReadBackData(id, v);
            }
        } else if (cmd == CmdReadAdjust && c != null) {
            // The reply is an offset added to oriA of motor id-1, so id 1 maps to the first motor
            // in the list.
            c.UpdateList(id, Main.GetMain().motorList.GetMotorList()[id - 1].GetNode().oriA + v);
        }
    }

    private static int Value(byte[] r, int i) {
        // The short cast sign-extends: 0xFF, 0xF6 becomes 0xFFF6, which is -10.
        return (short)(r[2 + i * 2] << 8 | r[3 + i * 2]);
    }

    private void Send(byte cmd, params int[] v) {
        HidStream s = stream;
        if (s == null) {
            return;
        }
        byte[] r = new byte[s.Device.GetMaxOutputReportLength()];
        r[1] = cmd;
        for (int i = 0; i < v.Length; i++) {
            // Each value keeps only its low 16 bits, high byte first, e.g. 300 becomes 0x01, 0x2C.
            r[2 + i * 2] = (byte)(v[i] >> 8);
            r[3 + i * 2] = (byte)v[i];
        }
        // Serializes writes, since the reader thread's power requests and main-thread commands can
        // arrive at the same time.
        lock (events) {
            try {
                s.Write(r);
            } catch (Exception) {
            }
        }
    }

    public void Hid_SendMotorData(int[] angles, int time, int[] ids) {
        // Packs time, count, then id/angle pairs, so angles needs at least as many entries as ids.
        // For example, ids {3,5}, angles {90,-10} and time 500 give {500, 2, 3, 90, 5, -10}.
        int[] v = new int[2 + ids.Length * 2];
        v[0] = time;
        v[1] = ids.Length;
        for (int i = 0; i < ids.Length; i++) {
            v[2 + i * 2] = ids[i];
            v[3 + i * 2] = angles[i];
        }
        Send(CmdMove, v);
    }

    public void Outage(int[] ids) {
        // Packs the count followed by the ids, e.g. {4,7} gives {2, 4, 7}; OutageAll sends a count
        // of 0 instead.
        int[] v = new int[ids.Length + 1];
        v[0] = ids.Length;
        ids.CopyTo(v, 1);
        Send(CmdOutage, v);
    }

    public void OutageAll() {
        Send(CmdOutage, 0);
    }

    public void ReadMotionFromRCU() {
        Send(CmdReadAngles);
    }

    public void SaveRobotAdjustRecord() {
        foreach (Motor m in Main.GetMain().motorList.GetMotorList()) {
            // Sends one report per motor, each holding id, offset, minimum and maximum.
            Send(CmdWriteAdjust, m.GetID(), m.Offset, m.FixMinAngle, m.FixMaxAngle);
        }
    }

    public void ReadRobotAdjustRecord() {
        Send(CmdReadAdjust);
    }
}
