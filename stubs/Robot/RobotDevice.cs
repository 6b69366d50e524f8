// Stand-in for the robot's controller board (a USB HID device): keeps the servos, the adjust record and the battery.
using System;
using System.Collections.Generic;
using HidSharp;

namespace Robot {
    public class RobotDevice : HidDevice {
        const int Vid = 0x0483, Pid = 0x5750;
        internal const int ReportLength = 65;
        readonly int[] angle, offset, min, max;
        readonly bool[] powered;
        double battery = 420;
        RobotStream open;
        bool plugged = true;

        public RobotDevice(int servos = 6) {
            angle = new int[servos + 1]; offset = new int[servos + 1]; min = new int[servos + 1]; max = new int[servos + 1]; powered = new bool[servos + 1];
            for (int i = 1; i <= servos; i++) { angle[i] = 90; min[i] = max[i] = -1; }
        }

        public int Angle(int id) { return angle[id]; }
        public bool Powered(int id) { return powered[id]; }
        public int Offset(int id) { return offset[id]; }
        public int Min(int id) { return min[id]; }
        public int Max(int id) { return max[id]; }
        public int Battery { get { return (int)battery; } }
        public bool Plugged {
            get { return plugged; }
            set { plugged = value; if (!value && open != null) open.Close(); }
        }

        static int S(byte[] r, int i) { return (short)(r[2 + i * 2] << 8 | r[3 + i * 2]); }
        static byte[] Report(params int[] v) {
            byte[] r = new byte[ReportLength];
            r[1] = (byte)v[0];
            for (int i = 1; i < v.Length; i++) { r[i * 2] = (byte)(v[i] >> 8); r[i * 2 + 1] = (byte)v[i]; }
            return r;
        }

        // Decodes HidControl's output reports [0, cmd, 2-byte values...] and answers with input reports of the same form.
        internal void Handle(byte[] r, Action<byte[]> reply) {
            lock (this) {
                int n = angle.Length;
                switch (r[1]) {
                    case 1:
                        for (int i = 0; i < S(r, 1); i++) { int id = S(r, 2 + 2 * i); angle[id] = S(r, 3 + 2 * i); powered[id] = true; }
                        battery -= 0.1;
                        break;
                    case 2:
                        for (int i = 0; i < S(r, 0); i++) powered[S(r, 1 + i)] = false;
                        if (S(r, 0) == 0) Array.Clear(powered);
                        break;
                    case 3:
                        for (int i = 1; i < n; i++) reply(Report(3, i, angle[i]));
                        break;
                    case 4:
                        int k = S(r, 0);
                        offset[k] = S(r, 1); min[k] = S(r, 2); max[k] = S(r, 3);
                        break;
                    case 5:
                        for (int i = 1; i < n; i++) reply(Report(5, i, offset[i], min[i], max[i]));
                        break;
                    case 6:
                        reply(Report(6, Battery));
                        break;
                }
            }
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration c) {
            if (!plugged) throw new System.IO.IOException("Unplugged");
            return open = new RobotStream(this);
        }
        /// <summary>
        /// The path is the fixed string "robot", unlike HidSharp devices, whose DevicePath is the
        /// operating system's path to the device.
        /// </summary>
        public override string DevicePath { get { return "robot"; } }
        public override string GetFileSystemName() { return DevicePath; }
        public override int GetMaxInputReportLength() { return ReportLength; }
        public override int GetMaxOutputReportLength() { return ReportLength; }
        public override int GetMaxFeatureReportLength() { return 0; }
        public override int VendorID { get { return Vid; } }
        public override int ProductID { get { return Pid; } }
        public override int ReleaseNumberBcd { get { return 0x100; } }
    }

    public class RobotDeviceList : DeviceList {
        readonly RobotDevice robot;
        public RobotDeviceList(RobotDevice robot) { this.robot = robot; }
        /// <summary>
        /// Lists only this one simulated board, and nothing while it is unplugged; HidSharp's local
        /// list enumerates every connected device.
        /// </summary>
        public override IEnumerable<Device> GetAllDevices() { return robot.Plugged ? new Device[] { robot } : new Device[0]; }
        public override bool AreDriversBeingInstalled { get { return false; } }
    }
}
