// Stand-in for the robot's controller board (a USB HID device): the open stream, input reports answered by RobotDevice.
using System;
using System.Collections.Concurrent;
using System.IO;
using HidSharp;

namespace Robot {
    public class RobotStream : HidStream {
        readonly BlockingCollection<byte[]> input = new BlockingCollection<byte[]>();
        readonly RobotDevice robot;

        internal RobotStream(RobotDevice robot) : base(robot) { this.robot = robot; ReadTimeout = 3000; WriteTimeout = 3000; }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        public override int Read(byte[] buffer, int offset, int count) {
            if (input.IsAddingCompleted || !input.TryTake(out byte[] r, ReadTimeout)) {
                if (input.IsAddingCompleted) throw new IOException("Closed");
                throw new TimeoutException();
            }
            count = Math.Min(count, r.Length);
            Array.Copy(r, 0, buffer, offset, count);
            return count;
        }

        /// <summary>
        /// Unlike a real HidStream, which sends the report to the device, each write is cut or
        /// zero-padded to RobotDevice.ReportLength and answered at once by RobotDevice.Handle,
        /// whose replies queue for Read.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) {
            if (input.IsAddingCompleted) throw new IOException("Closed");
            byte[] r = new byte[RobotDevice.ReportLength];
            Array.Copy(buffer, offset, r, 0, Math.Min(count, r.Length));
            robot.Handle(r, input.Add);
        }

        protected override void Dispose(bool disposing) {
            input.CompleteAdding();
            base.Dispose(disposing);
        }

        public override void GetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override void SetFeature(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
    }
}
